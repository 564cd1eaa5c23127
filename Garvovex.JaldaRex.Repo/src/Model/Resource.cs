using System;
using System.Collections.Generic;
using FluentNHibernate.Mapping;
using Garvovex.JaldaRex.Repo.Security;

namespace Garvovex.JaldaRex.Repo.Model
{
    /// <summary>
    /// Nhibernate entity for an ACL resource
    /// </summary>
    public class Resource : IHasLastUpdate
    {
        /// <summary>
        /// Parameterless constructor
        /// </summary>
        public Resource()
        {
            // Starts empty so AddResource on ResourceGroup can append without a null check.
            Groups = new List<ResourceGroup>();
        }

        /// <summary>
        /// Unique id of the resource
        /// </summary>
        public virtual Guid Id { get; set; }

        /// <summary>
        /// For Nhibernate concurrency control
        /// </summary>
        public virtual int Version { get; protected internal set; }

        /// <summary>
        /// The last update of the resource
        /// </summary>
        public virtual DateTime LastUpdate { get; set; }

        /// <summary>
        /// The resource name
        /// </summary>
        public virtual string Name { get; set; }

        /// <summary>
        /// The resource description
        /// </summary>
        public virtual string Description { get; protected internal set; }

        /// <summary>
        /// The user owner of this resource
        /// </summary>
        public virtual User User { get; set; }

        /// <summary>
        /// Resource groups containing this resource
        /// </summary>
        public virtual IList<ResourceGroup> Groups { get; set; }
    }

    /// <summary>
    /// NHibernate mapping of <see cref="Resource" /> class
    /// </summary>
    internal class ResourceMap : ClassMap<Resource>
    {
        public ResourceMap()
        {
            Id(x => x.Id).GeneratedBy.Guid();
            Version(x => x.Version).Not.Nullable();
            Map(x => x.LastUpdate).Not.Nullable().Default("current_timestamp");
            Map(x => x.Name).CustomSqlType("text").Not.Nullable();
            Map(x => x.Description).CustomSqlType("text").Nullable();
            // Inverse, so links are written only from ResourceGroup.Resources; adding a group here
            // alone is not saved.
            HasManyToMany(x => x.Groups).Inverse().Table("resource_to_resource_group");
            // Mapped as one-to-one without cascade: saving the resource never saves or updates the
            // owning user.
            HasOne(x => x.User).Cascade.None(); // We don't want to saveOrUpdate the user whenever we save the resource
        }
    }
}
