/*
 * Defines an access-control record that links a principal, an optional resource and an action to a
 * string value, and its NHibernate mapping, which puts the principal, resource and action columns
 * into one shared index, idx_acl_entry.
 */
using System;
using System.ComponentModel.DataAnnotations;
using FluentNHibernate.Mapping;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class AclEntry
    {
        public virtual Guid Id { get; set; }
        public virtual Guid PrincipalId { get; set; }
        public virtual Guid? ResourceId { get; set; }
        public virtual string Action { get; set; }
        public virtual string Value { get; set; }
    }

    public class AclEntryMapping : ClassMap<AclEntry>
    {
        public AclEntryMapping()
        {
            Id(x => x.Id).GeneratedBy.Guid();
            Map(x => x.PrincipalId, "PrincipalId").Not.Nullable().Index("idx_acl_entry");
            // ResourceId is the only nullable column here; AclEntryQuery matches a null resource
            // when no resource id is given.
            Map(x => x.ResourceId, "ResourceId").Index("idx_acl_entry");
            Map(x => x.Action, "Action").Not.Nullable().Index("idx_acl_entry");
            Map(x => x.Value, "Value").Not.Nullable();
        }
    }
}
