/*
 * Describes one SAML identity-provider setup as an NHibernate entity: its route, identity-provider
 * files, user-matching strategy and the attribute names that strategy needs. Data annotations
 * cover single-field rules and Validate adds the cross-field rules that depend on Strategy. The
 * nested map stores the strings and enums in text columns and makes EntityId unique. LoginUrl and
 * RedirectUri are not mapped and are computed from ServiceProviderUri on each read.
 */
using FluentNHibernate.Mapping;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Garvovex.JaldaRex.Repo.Model.Validation;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class SamlConfiguration : IHasLastUpdate, IValidatableObject
    {
        private const string BaseRoute = "login/saml";

        public virtual Guid Id { get; set; }

        [Required(ErrorMessage = "Saml configuration name is required")]
        public virtual string Name { get; set; }

        public virtual File IdentityProviderMetadata { get; set; }

        public virtual File IdentityProviderLogo { get; set; }

        public virtual SamlPortal Portal { get; set; }

        [Url(ErrorMessage = "Invalid service provider url")]
        public virtual string ServiceProviderUri { get; set; }

        [Required(ErrorMessage = "Saml entity ID is required")]
        public virtual string EntityId { get; set; }

        [Required(ErrorMessage = "Saml configuration strategy is required")]
        public virtual SamlAuthMatchBy Strategy { get; set; }

        public virtual string UserIdAttribute { get; set; }

        public virtual string UserDirectoryAttribute { get; set; }

        public virtual string EmailAttribute { get; set; }

        public virtual Uri LoginUrl
        {
            get
            {
                // Resolution follows standard relative-URI rules, so a trailing slash matters.
                // With a base ending in /app/ and EntityId abc, the result ends in
                // /app/login/saml/abc. Without the slash, the last segment is replaced and the
                // result ends in /login/saml/abc. A null or relative ServiceProviderUri makes the
                // constructor throw.
                var baseUri = new Uri(ServiceProviderUri);
                return new Uri(baseUri, $"{BaseRoute}/{EntityId}");
            }
        }

        [Required]
        [AllowedValues("SHA-1", "SHA-256", ErrorMessage = "Saml configuration supports signing algorithms: SHA-1, SHA-256")]
        public virtual string SigningAlgorithm { get; set; }

        public virtual DateTime Created { get; protected internal set; }

        public virtual DateTime LastUpdate { get; set; }

        public virtual Uri RedirectUri { get { return new Uri(ServiceProviderUri); } }

        internal class SamlConfigurationMap : ClassMap<SamlConfiguration>
        {
            public SamlConfigurationMap()
            {
                Id(x => x.Id).GeneratedBy.Guid();

                Map(x => x.Name).CustomSqlType("text").Not.Nullable();

                Map(x => x.Portal).Not.Nullable().CustomSqlType("text").CustomType<GenericEnumMapper<SamlPortal>>();
                Map(x => x.ServiceProviderUri).CustomSqlType("text").Not.Nullable();

                // The database enforces uniqueness as well as the service's duplicate check before
                // saving.
                Map(x => x.EntityId).CustomSqlType("text").Unique().Not.Nullable();
                Map(x => x.Strategy).Not.Nullable().CustomSqlType("text").CustomType<GenericEnumMapper<SamlAuthMatchBy>>();
                Map(x => x.UserIdAttribute).CustomSqlType("text").Nullable();
                Map(x => x.UserDirectoryAttribute).CustomSqlType("text").Nullable();
                Map(x => x.EmailAttribute).CustomSqlType("text").Nullable();
                Map(x => x.SigningAlgorithm).Not.Nullable();
                // ReadOnly stops NHibernate from writing Created, and the database default fills
                // it on insert.
                Map(x => x.Created).Not.Nullable().Generated.Insert().Default("current_timestamp").ReadOnly();
                // LastUpdate is read-only here too, so a value assigned in code is not written by
                // this mapping.
                Map(x => x.LastUpdate).Not.Nullable().Default("current_timestamp").ReadOnly();
                

                // Deleting a configuration also deletes the referenced metadata and logo File
                // records.
                References(x => x.IdentityProviderMetadata).Nullable().Cascade.Delete();
                References(x => x.IdentityProviderLogo).Nullable().Cascade.Delete();
            }
        }

        /// <summary>
        /// Email requires EmailAttribute, while DomainName requires both UserIdAttribute and
        /// UserDirectoryAttribute; other strategies add nothing. Every failing check is collected,
        /// so a DomainName setup with neither attribute yields two results. An empty list means
        /// valid.
        /// </summary>
        public virtual IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            var result = new List<ValidationResult>();
            
            if (Strategy == SamlAuthMatchBy.Email && string.IsNullOrEmpty(EmailAttribute))
            {
                result.Add(new ValidationResult("Missing Email Attribute"));
            }

            if (Strategy == SamlAuthMatchBy.DomainName && string.IsNullOrEmpty(UserIdAttribute))
            {
                result.Add(new ValidationResult("Missing User Id Attribute"));
            }

            if (Strategy == SamlAuthMatchBy.DomainName && string.IsNullOrEmpty(UserDirectoryAttribute))
            {
                result.Add(new ValidationResult("Missing User Directory Attribute"));
            }
            return result;
        }
    }
}
