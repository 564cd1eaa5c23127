/*
 * Stores a named origin with an optional description and address and a last-update time, under a
 * Guid key that NHibernate generates.
 */
using System;
using FluentNHibernate.Mapping;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class OnDemandOrigin : IHasLastUpdate
    {
        public virtual Guid Id { get; set; }

        public virtual string Name { get; set; }

        public virtual string Description { get; set; }

        public virtual string Address { get; set; }

        public virtual DateTime LastUpdate { get; set; }
    }

    internal class OndemandOriginMap : ClassMap<OnDemandOrigin>
    {
        public OndemandOriginMap()
        {
            this.Id(x => x.Id).GeneratedBy.Guid();

            this.Map(x => x.Name).CustomSqlType("text").Not.Nullable();
            this.Map(x => x.Description).CustomSqlType("text").Nullable();
            this.Map(x => x.Address).CustomSqlType("text").Nullable();
            // The database default applies only when an insert leaves the column out. This mapping
            // is writable, so NHibernate sends the property's own value.
            this.Map(x => x.LastUpdate).Not.Nullable().Default("current_timestamp");
        }
    }
}
