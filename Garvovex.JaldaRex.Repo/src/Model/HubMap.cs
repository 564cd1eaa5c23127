/*
 * Maps Hub with a Version column for optimistic concurrency and database-filled timestamps.
 */
using FluentNHibernate.Mapping;

namespace Garvovex.JaldaRex.Repo.Model
{
    internal class HubMap : ClassMap<Hub>
    {
        public HubMap()
        {
            Id(x => x.Id).GeneratedBy.Guid();
            Version(x => x.Version).Not.Nullable();
            Map(x => x.Name).CustomSqlType("text").Not.Nullable();
            Map(x => x.Description).CustomSqlType("text").Nullable();
            Map(x => x.Address).CustomSqlType("text").Not.Nullable();

            // The database fills both timestamps with current_timestamp on insert and NHibernate
            // reads them back. Because they are read-only, values set in code are never written.
            Map(x => x.Created).Not.Nullable().Default("current_timestamp").Generated.Insert().ReadOnly();
            Map(x => x.LastUpdate).Not.Nullable().Default("current_timestamp").Generated.Insert().ReadOnly();

            // Inverse means HubDestination's Hub reference writes the key, which AddHubDestination
            // sets. AllDeleteOrphan deletes destinations removed from the list.
            HasMany(x => x.HubDestinations).AsBag()
                .Inverse()
                .Cascade.AllDeleteOrphan();
        }
    }
}
