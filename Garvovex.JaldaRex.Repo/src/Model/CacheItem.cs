/*
 * Stores a cache entry under a Guid the caller supplies, holding a text value, the name of its
 * type and an expiry time.
 */
using System;
using FluentNHibernate.Mapping;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class CacheItem
    {
        public virtual Guid Id { get; set; }

        public virtual DateTime ExpireOn { get; set; }

        public virtual string Value { get; set; }

        public virtual string ValueType { get; set; }
    }

    internal class TransientRequestItemMap : ClassMap<CacheItem>
    {
        public TransientRequestItemMap()
        {
            // Assigned means NHibernate generates no key, so Id must be set before saving.
            this.Id(x => x.Id).GeneratedBy.Assigned();

            this.Map(x => x.ValueType).CustomSqlType("text").Not.Nullable();
            this.Map(x => x.ExpireOn).Not.Nullable();
            // LazyLoad leaves the large text value unread until Value is first accessed.
            this.Map(x => x.Value).CustomSqlType("text").Not.Nullable().LazyLoad();
        }
    }
}
