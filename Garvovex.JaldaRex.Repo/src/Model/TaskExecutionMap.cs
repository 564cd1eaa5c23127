/*
 * Maps TaskExecution with optimistic versioning, text-stored status, optional links to task,
 * trigger and parent, and a partial index over enqueued executions.
 */
using FluentNHibernate.Mapping;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class TaskExecutionMap : ClassMap<TaskExecution>
    {
        /// <summary>
        /// Covers only rows whose status text is 'Enqueued', ordered highest priority first and
        /// then oldest first, so it depends on Status being stored under its name.
        /// </summary>
        public static string IndexesCreateSql = "CREATE INDEX idx_task_execution_enqueud_by_prio_created ON task_execution (priority DESC NULLS FIRST, created ASC NULLS LAST) WHERE status = 'Enqueued'; ";

        public static string IndexesDropSql =  "DROP INDEX idx_task_execution_enqueud_by_prio_created;";

        public TaskExecutionMap()
        {
            Id(x => x.Id).GeneratedBy.Guid();

            Version(x => x.Version).Not.Nullable();

            Map(x => x.Created).Default("current_timestamp").Not.Nullable().Generated.Insert().ReadOnly();
            Map(x => x.LastUpdate).Default("current_timestamp").Not.Nullable();
            
            Map(x => x.TaskType).Not.Nullable().CustomSqlType("text");

            References(x => x.Task).Nullable();
            // Parent_id must match the KeyColumn of Children, since both describe the same parent
            // link.
            References(x => x.Parent).Nullable().Column("Parent_id");
            References(x => x.Trigger).Nullable();

            Map(x => x.Status).Not.Nullable().CustomSqlType("text").CustomType<GenericEnumMapper<TaskExecution.TaskExecutionStatus>>();
            Map(x => x.Priority).Not.Nullable();
            Map(x => x.Completed).Nullable();
            Map(x => x.Progress).Not.Nullable().Default("0");
            // Config is lazy, so it is fetched only when first read rather than with the row.
            Map(x => x.Config).LazyLoad().Nullable().CustomSqlType("text");
            Map(x => x.Result).Nullable().CustomSqlType("text");
            Map(x => x.RetryCount).Not.Nullable().Default("0");
            Map(x => x.MaxRetry).Not.Nullable().Default("0");
            Map(x => x.WaitBeforeRetry).Not.Nullable().Default("0");
            Map(x => x.StartAfter).Nullable();
            Map(x => x.RunTimeout).Nullable();
            Map(x => x.TimeoutAt).Nullable();
            Map(x => x.LastHearthBeat).Nullable();

            // Logs are saved with their execution, but being inverse, each log's own TaskExecution
            // reference sets the key, which AddTaskExecutionLog assigns.
            HasMany<TaskExecutionLog>(x => x.TaskExecutionLogs).AsBag().Inverse().Cascade.All();
            // Deleting an execution also deletes its child executions.
            HasMany<TaskExecution>(x => x.Children).AsBag().KeyColumn("Parent_id").Inverse().Cascade.Delete();

        }

    }
}
