/*
 * Maps DataConnection to its table with FluentNHibernate: a version column for optimistic
 * concurrency, a name unique per app, and cascading deletes of the cache task, the cache file and
 * every child collection. CacheStatus is not stored; a SQL formula computes it each time the
 * entity is loaded.
 */
using FluentNHibernate.Mapping;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class DataConnectionMap : ClassMap<DataConnection>
    {
        /// <summary>
        /// Derives the status from the newest execution of the connection's cache task, so the CASE
        /// order matters: with a task whose latest execution has a status not listed, a set cache
        /// file gives Generated and a missing one gives NeverGenerated.
        /// </summary>
        private const string CacheStatusSql =
            @"(
            SELECT CASE
                WHEN c.cache_task_id IS NULL THEN 'NeverGenerated'
                WHEN e.status IN ('Enqueued', 'Assigned') THEN 'Enqueued'
                WHEN e.status = 'Running' THEN 'Generating'
                WHEN e.status = 'Failed' THEN 'Error'
                WHEN e.status IN('Aborting', 'Aborted') THEN 'Aborted'
                WHEN c.cache_file_id IS NULL THEN 'NeverGenerated'
                ELSE 'Generated'
            END
            FROM data_connection c LEFT JOIN task_execution e ON(c.cache_task_id = e.task_id)
            WHERE id = c.id
            ORDER BY e.created DESC, e.id
            LIMIT 1)";

        public DataConnectionMap()
        {
            Id(x => x.Id).GeneratedBy.Guid();

            Version(x => x.Version).Not.Nullable();

            Map(x => x.Created).Not.Nullable().Default("current_timestamp").Generated.Insert().ReadOnly();
            Map(x => x.LastUpdate).Not.Nullable().Default("current_timestamp");
            Map(x => x.LastDocumentReloadTimestamp).Nullable();
            Map(x => x.LastMetaDataReloadTimestamp).Nullable();
            Map(x => x.Name).CustomSqlType("text").Not.Nullable().UniqueKey("idx_app_data_connection_name_unique");
            Map(x => x.Description).CustomSqlType("text").Nullable();
            // Shares the unique key with Name, so a name must be unique within its app, not
            // globally.
            References(x => x.App).Not.Nullable().UniqueKey("idx_app_data_connection_name_unique");
            Map(x => x.ConnectionString).CustomSqlType("text").Not.Nullable();
            Map(x => x.ApplyUserSessionAccess).Not.Nullable();
            Map(x => x.CacheStatus).Formula(CacheStatusSql);

            // Left out of optimistic locking, so a status change does not increase Version.
            Map(x => x.ConnectionStatus).CustomSqlType("text").CustomType<GenericEnumMapper<DataConnection.DataConnectionStatus>>().Not.Nullable().Not.OptimisticLock();
            Map(x => x.LastCacheUpdateStart).Nullable();
            Map(x => x.LastCacheUpdate).Nullable();
            Map(x => x.StatusDescription).CustomSqlType("text").Nullable();
            References(x => x.CacheTask).Nullable().Cascade.Delete();
            // Inverse: each child row owns the foreign key, so the child must reference this
            // connection, as Add does for fields.
            HasMany(x => x.FilterFields).AsBag().Inverse().Cascade.Delete();
            HasMany(x => x.ReportCycleFields).AsBag().Inverse().Cascade.Delete();            
            HasMany(x => x.ConditionRules).AsBag().Inverse().Cascade.Delete();
            HasMany(x => x.QvEntities).AsBag().Inverse().Cascade.Delete();
            HasMany(x => x.Variables).AsBag().Inverse().Cascade.Delete();
            HasMany(x => x.Fields).AsBag().Inverse().Cascade.Delete();           

            References(x => x.CacheFile).Nullable().Cascade.Delete();

            // Updates send only the columns that changed.
            DynamicUpdate();
        }        
    }
}
