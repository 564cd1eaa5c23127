/*
 * Maps Engine to its table for NHibernate, with a version column for optimistic concurrency and a
 * creation time filled in by the database.
 */
using FluentNHibernate.Mapping;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class EngineMap : ClassMap<Engine>
    {
        public EngineMap()
        {            
            Id(x => x.Id).GeneratedBy.Guid();

            Version(x => x.Version).Not.Nullable();
            // Read-only and generated on insert, so NHibernate never writes Created and reloads
            // the database default after inserting.
            Map(x => x.Created).Not.Nullable().Default("current_timestamp").Generated.Insert().ReadOnly();
            Map(x => x.LastUpdate).Not.Nullable().Default("current_timestamp");
            Map(x => x.Enabled).Not.Nullable();
            Map(x => x.Name).CustomSqlType("text").Nullable();
            Map(x => x.Description).CustomSqlType("text").Nullable();
            // Host is unique, so saving a second engine with the same host fails at the database.
            Map(x => x.Host).Not.Nullable().CustomSqlType("text").UniqueKey("idx_engine_host_unique");
            Map(x => x.Status).Not.Nullable().CustomSqlType("text");
            Map(x => x.AvailableProcessors).Nullable();
            Map(x => x.LastHeartbeat).Nullable();
        }
    }
}
