using System;
using System.Collections.Generic;
using FluentNHibernate.Mapping;

namespace Garvovex.JaldaRex.Repo.Model
{
    /// <summary>
    /// NHibernate entity for an ACL resource group
    /// </summary>
    public class ResourceGroup
    {
        /// <summary>
        /// Parameterless constructor
        /// </summary>
        public ResourceGroup()
        {
            // Starts empty so AddResource can append immediately.
            Resources = new List<Resource>();
        }

        /// <summary>
        /// Unique id of the resource group
        /// </summary>
        public virtual Guid Id { get; set; }

        /// <summary>
        /// Resource group name
        /// </summary>
        public virtual string Name { get; set; }

        /// <summary>
        /// Resource group description
        /// </summary>
        public virtual string Description { get; set; }

        /// <summary>
        /// The resurce group last update
        /// </summary>
        public virtual DateTime LastUpdate { get; set; }

        /// <summary>
        /// Resources contained in this resource group
        /// </summary>
        public virtual IList<Resource> Resources { get; set; }

        /// <summary>
        /// Additional method to add a resource for the collection resource groups and resources
        /// </summary>
        /// <param name="resource">The resource to add</param>
        public virtual void AddResource(Resource resource)
        {
            Resources.Add(resource);
            resource.Groups.Add(this);
        }
    }

    /// <summary>
    /// NHibernate mapping of <see cref="ResourceGroup" /> class
    /// </summary>
    internal class ResourceGroupMap : ClassMap<ResourceGroup>
    {
        public ResourceGroupMap()
        {
            Id(x => x.Id).GeneratedBy.Guid();
            Map(x => x.Name).CustomSqlType("text").Not.Nullable();
            Map(x => x.Description).CustomSqlType("text").Nullable();
            // LastUpdate is the optimistic-concurrency version, so NHibernate sets it on every
            // update and rejects updates based on a stale value.
            Version(x => x.LastUpdate);
            // Owning side of the resource-group link; Resource.Groups is inverse.
            HasManyToMany(x => x.Resources).Table("resource_to_resource_group");
        }
    }
}
