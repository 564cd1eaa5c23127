/*
 * Holds per-tenant JWT settings: the certificate text, the strategy used to match a token to a
 * user, and the attribute names each strategy reads. KeyFromCertificate turns the stored
 * certificate into a SecurityKey. IsValid checks that the attributes the chosen strategy needs are
 * filled in. AuthenticationSettings groups this JWT configuration with a free-form Auth
 * dictionary.
 */
using FluentNHibernate.Mapping;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class JwtConfiguration
    {
        public virtual Guid Id { get; set; }
        public virtual string Certificate { get; set; }
        public virtual JwtMatchBy Strategy { get; set; }
        public virtual string UserIdAttribute { get; set; }
        public virtual string UserDirectoryAttribute { get; set; }
        public virtual string EmailAttribute { get; set; }

        public virtual SecurityKey KeyFromCertificate()
        {
            // The certificate text is converted byte for byte as ASCII and loaded as an X509
            // certificate; this throws if Certificate is null or the bytes are not a readable
            // certificate.
            var certificateBytes = Encoding.ASCII.GetBytes(Certificate);
            var cert = new X509Certificate2(certificateBytes);
            return new X509SecurityKey(cert);
        }

        public virtual bool IsValid()
        {
            // DomainName needs both the user directory and user id attributes, Email needs only
            // the email attribute. For example, Email with EmailAttribute "  " gives false, since
            // whitespace counts as empty.
            switch (Strategy)
            {
                case JwtMatchBy.DomainName:
                    return !string.IsNullOrWhiteSpace(UserDirectoryAttribute) && !string.IsNullOrWhiteSpace(UserIdAttribute);
                case JwtMatchBy.Email:
                    return !string.IsNullOrWhiteSpace(EmailAttribute);
            }
            // Any other strategy is never valid.
            return false;
        }
    }

    internal class JwtConfigurationMap : ClassMap<JwtConfiguration>
    {
        public JwtConfigurationMap()
        {
            Id(x => x.Id).GeneratedBy.Guid();
            Map(x => x.Certificate).CustomSqlType("text").Not.Nullable();
            // The strategy is stored as enum text through GenericEnumMapper.
            Map(x => x.Strategy).Not.Nullable().CustomSqlType("text").CustomType<GenericEnumMapper<JwtMatchBy>>();
            Map(x => x.UserIdAttribute).Nullable();
            Map(x => x.UserDirectoryAttribute).Nullable();
            Map(x => x.EmailAttribute).Nullable();
        }
    }

    /// <summary>
    /// Per-tenant authentication configuration.
    /// It's currently effectively only JWT, but should we need per-tenant configuration of other auth methods, it's here
    /// </summary>
    public class AuthenticationSettings
    {
        public Dictionary<string, object> Auth { get; set; }
        public virtual JwtConfiguration Jwt { get; set; }
    }
}
