/*
 * Describes runs of a task. BareTaskExecution holds the summary fields of one run, with NodaTime
 * LocalDateTime stamps that carry no time zone. TaskExecution extends it with its log entries and
 * counters.
 */
using System;
using System.Collections.Generic;
using NodaTime;

namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class BareTaskExecution
    {
        public Guid Id { get; set; }
        public int Version { get; set; }
        public string TaskType { get; set; }
        public float Priority { get; set; }
        public LocalDateTime Created { get; set; }
        public LocalDateTime LastUpdate { get; set; }
        /// <summary>
        /// Nullable, unlike Created and LastUpdate, so a run may have no completion time.
        /// </summary>
        public LocalDateTime? Completed { get; set; }
        public float Progress { get; set; }
        public string Status { get; set; }        
        /// <summary>
        /// System.Threading.Tasks is not imported, so this is not the threading Task type.
        /// </summary>
        public Task Task { get; set; }
    }

    public class TaskExecution : BareTaskExecution
    {
        public IList<TaskExecutionLog> TaskExecutionLogs { get; set; }
        public TaskExecutionStats TaskExecutionStats { get; set; }
    }
}
