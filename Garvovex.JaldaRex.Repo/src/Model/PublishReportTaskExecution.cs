/*
 * Plain summary of a report publishing task: its identity, owner, last and next run times,
 * statuses and progress, where the status and time fields may be absent.
 */
using System;
using static Garvovex.JaldaRex.Repo.Model.TaskExecution;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class PublishReportTaskExecution
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public TaskExecutionStatus? LastExecutionStatus { get; set; }

        public DateTime? LastExecution { get; set; }

        public DateTime? NextExecution { get; set; }

        public TaskExecutionStatus? Status { get; set; }

        public User Owner { get; set; }

        public virtual float Progress { get; set; }
    }
}
