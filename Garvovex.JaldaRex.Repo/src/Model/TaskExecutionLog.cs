/*
 * Maps one log entry of a task execution, with a database-generated Created time, a level enum
 * stored as text and a free description. It also holds SQL to create and drop an index on
 * (execution, created).
 */
using FluentNHibernate.Mapping;
using System;
using System.Linq.Expressions;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class TaskExecutionLog
    {
        public virtual Guid Id { get; set; }
        public virtual TaskExecution TaskExecution { get; set; }
        public virtual DateTime Created { get; set; }
        public virtual TaskExecutionLogLevel Level { get; set; }
        public virtual string Description { get; set; }

        /// <summary>
        /// Equality and hashing use TaskExecution and Created, not Id; Created is set by the
        /// database at insert, so before that it holds default(DateTime).
        /// </summary>
        protected bool Equals(TaskExecutionLog other)
        {
            return Equals(TaskExecution, other.TaskExecution) && Created.Equals(other.Created);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Only an object of exactly the same runtime type can be equal, so a subclass instance
            // never is.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((TaskExecutionLog) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying by 397 and XOR-ing mixes both fields, and unchecked lets the product
                // wrap instead of throwing; a null TaskExecution contributes 0.
                return ((TaskExecution != null ? TaskExecution.GetHashCode() : 0) * 397) ^ Created.GetHashCode();
            }
        }
    }

    public class TaskExecutionLogMap : ClassMap<TaskExecutionLog>
    {
        public static string IndexesCreateSql = "CREATE INDEX idx_task_execution_log_by_execution_created ON task_execution_log (task_execution_id ASC NULLS LAST, created ASC NULLS LAST);";
        public static string IndexesDropSql = "DROP INDEX idx_task_execution_log_by_execution_created;";


        public TaskExecutionLogMap()
        {
            Id(x => x.Id).GeneratedBy.Guid();
            References(x => x.TaskExecution).Not.Nullable();
            Map(x => x.Created).Default("current_timestamp").Not.Nullable().Generated.Insert().ReadOnly();
            Map(x => x.Level).Not.Nullable().CustomSqlType("text").CustomType<GenericEnumMapper<TaskExecutionLogLevel>>();
            Map(x => x.Description).Nullable().CustomSqlType("text");
        }
    }
}
