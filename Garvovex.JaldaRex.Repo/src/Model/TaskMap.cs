/*
 * Maps Task, deriving its last execution time and status from task_execution through read-only
 * subqueries, and owning its triggers and executions by cascade.
 */
using FluentNHibernate.Automapping;
using FluentNHibernate.Mapping;
using System;
using System.Linq.Expressions;

namespace Garvovex.JaldaRex.Repo.Model
{
    class TaskMap : ClassMap<Task>
    {
        /// <summary>
        /// Picks the newest execution and breaks equal created times by id, and the status formula
        /// uses the same order, so time and status come from one row; with no executions the result
        /// is null. The unqualified id is resolved against the task row.
        /// </summary>
        const string LastExecutionSql = @"(
                SELECT e.created
                FROM task_execution e
                WHERE e.task_id = id
                ORDER BY e.created DESC, e.id
                LIMIT 1
            )";
        const string LastExecutionStatusSql = @"( 
                SELECT e.status
                FROM task_execution e
                WHERE e.task_id = id
                ORDER BY e.created DESC, e.id
                LIMIT 1
            )";


        public TaskMap()
        {
            Id(x => x.Id).GeneratedBy.Guid();
            Version(x => x.Version).Not.Nullable();
            Map(x => x.Created).Not.Nullable().Default("current_timestamp").Generated.Insert().ReadOnly();
            Map(x => x.LastUpdate).Not.Nullable().Default("current_timestamp");
            Map(x => x.TaskType).CustomSqlType("text").Not.Nullable();
            Map(x => x.Name).CustomSqlType("text").Not.Nullable();
            Map(x => x.Description).CustomSqlType("text").Nullable();
            Map(x => x.Enabled).Not.Nullable();

            Map(x => x.LastExecution).Formula(LastExecutionSql);
            Map(x => x.LastExecutionStatus).Formula(LastExecutionStatusSql);

            HasMany(x => x.TaskExecutions).AsBag().Inverse().Cascade.Delete();

            // The trigger's Task_id column owns the link; triggers removed from this collection,
            // or belonging to a deleted task, are deleted.
            HasMany(x => x.Triggers).KeyColumn("Task_id").Inverse().Cascade.AllDeleteOrphan();
        }
    }
}
