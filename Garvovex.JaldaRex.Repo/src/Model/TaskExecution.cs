using System;
using System.Collections.Generic;
using System.Linq;
using FluentNHibernate.Conventions;
using FluentNHibernate.Mapping;

namespace Garvovex.JaldaRex.Repo.Model
{
    /// <summary>
    /// Per-phase counts taken from the execution's log descriptions, plus the span of time those
    /// logs cover.
    /// </summary>
    public class TaskExecutionStats
    {
        public TimeSpan ElapsedTime { get; set; }
        public int StartedResolution { get; set; }
        public int FinishedResolution { get; set; }
        public int StartedProduction { get; set; }
        public int FinishedProduction { get; set; }
        public int StartedPublishing { get; set; }
        public int FinishedPublishing { get; set; }
        public int ReportFailures { get; set; }
    }

    public class TaskExecution : IHasLastUpdate
    {
        private readonly IList<TaskExecution> _children;

        private readonly IList<TaskExecutionLog> _taskExecutionLogs;

        /// <summary>
        /// The collections are created here and only exposed through getters, so they are never
        /// null on a new instance.
        /// </summary>
        public TaskExecution()
        {
            _taskExecutionLogs = new List<TaskExecutionLog>();
            _children = new List<TaskExecution>();
            // New executions start Enqueued, the only status the queue index in TaskExecutionMap
            // covers.
            Status = TaskExecutionStatus.Enqueued;
        }

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        public virtual Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the version number.
        /// </summary>
        public virtual int Version { get; set; }

        /// <summary>
        /// Gets or sets the task execution type.
        /// </summary>
        public virtual string TaskType { get; set; }

        /// <summary>
        /// Gets or sets the Task.
        /// </summary>
        public virtual Task Task { get; set; }

        /// <summary>
        /// Gets or sets the Trigger.
        /// </summary>
        public virtual Trigger Trigger { get; set; }

        /// <summary>
        /// Gets or sets the parent Task Execution.
        /// </summary>
        public virtual TaskExecution Parent { get; set; }

        /// <summary>
        /// Gets or sets the priority.        
        /// </summary>
        public virtual float Priority { get; set; }

        /// <summary>
        /// Gets or sets the creation timestamp.
        /// </summary>
        public virtual DateTime Created { get; set; }

        /// <summary>
        /// Gets or sets the time stamp when the task has last been updated.
        /// </summary>
        public virtual DateTime LastUpdate { get; set; }

        /// <summary>
        /// Gets the completion timestamp.
        /// </summary>
        public virtual DateTime? Completed { get; set; }

        /// <summary>
        /// Gets or sets the progress percentage.
        /// </summary>
        public virtual float Progress { get; set; }

        /// <summary>
        /// Gets or sets the config.
        /// </summary>
        public virtual string Config { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        public virtual TaskExecutionStatus Status { get; set; }

        /// <summary>
        /// Gets or sets the execution result.
        /// </summary>
        public virtual string Result { get; set; }

        /// <summary>
        /// Gets or sets the number of the retry attempt.
        /// </summary>
        public virtual int RetryCount { get; set; }

        /// <summary>
        /// Gets or sets the number of maximum retry attempts.
        /// </summary>
        public virtual int MaxRetry { get; set; }

        /// <summary>
        /// Gets or sets the wait time before the next retry attempt.
        /// </summary>
        public virtual int WaitBeforeRetry { get; set; }

        /// <summary>
        /// Gets or sets the timestamp to wait before execution.
        /// </summary>
        public virtual DateTime? StartAfter { get; set; }

        /// <summary>
        /// Gets or sets the running timeout.
        /// </summary>
        public virtual int? RunTimeout { get; set; }

        /// <summary>
        /// Gets or sets the running timeout timestamp.
        /// </summary>
        public virtual DateTime? TimeoutAt { get; set; }

        /// <summary>
        /// Gets or sets the execution end time      
        /// </summary>
        public virtual DateTime EndTime { get; set; }

        /// <summary>
        /// Gets or sets the last heart beat time e.g. from an engine.        
        /// </summary>
        public virtual DateTime? LastHearthBeat { get; set; }

        /// <summary>
        /// Gets the entire collection of task execution logs.
        /// </summary>
        public virtual IList<TaskExecutionLog> TaskExecutionLogs
        {
            get { return _taskExecutionLogs; }
        }

        /// <summary>
        /// Gets the entire collection of child task executions
        /// </summary>
        public virtual IList<TaskExecution> Children
        {
            get { return _children; }
        }

        /// <summary>
        /// Adds a new task execution log
        /// </summary>
        public virtual void AddTaskExecutionLog(TaskExecutionLog t)
        {
            // Sets the back-reference first. The log mapping is inverse, so the log's own
            // TaskExecution supplies the foreign key.
            t.TaskExecution = this;
            TaskExecutionLogs.Add(t);
        }

        public virtual TaskExecutionStats TaskExecutionStats
        {
            get
            {
                // Returns null, not zeroed stats, when the execution has no logs.
                if (TaskExecutionLogs.IsEmpty())
                    return null;
                var stats = new TaskExecutionStats();
                var logs = TaskExecutionLogs.OrderBy(tlog => tlog.Created).ToList();
                if (logs.IsEmpty())
                    stats.ElapsedTime = new TimeSpan(0);
                // Only logs from the last scheduler-startup reset onward are counted. Example:
                // logs at 10:00, a reset at 10:05 and a last log at 10:20 give ElapsedTime 15
                // minutes, and the 10:00 log is ignored.
                var lastReset = logs.LastOrDefault(t => t.Description.StartsWith("Execution reset by scheduler startup"));
                if (lastReset != null)
                {
                    logs = logs.Skip(logs.IndexOf(lastReset)).ToList();
                }
                // Elapsed time is first-to-last log in the window, not time until now. A single
                // log gives zero.
                stats.ElapsedTime = logs.Last().Created - logs.First().Created;

                // Counts depend on exact description prefixes, so rewording those log messages
                // changes these numbers silently.
                var startedResolution = logs.Where(t => t.Description.StartsWith("Starting content resolution"));
                var finishedResolution = logs.Where(t => t.Description.StartsWith("Finished content resolution"));
                var startedProduction = logs.Where(t => t.Description.StartsWith("Starting content production"));
                var finishedProduction = logs.Where(t => t.Description.StartsWith("Finished content production"));
                var startedPublishing = logs.Where(t => t.Description.StartsWith("Starting publishing"));
                var finishedPublishing = logs.Where(t => t.Description.StartsWith("Finished publishing"));
                var failedReports = logs.Where(t => t.Description.StartsWith("Failed report generation"));

                stats.StartedResolution = startedResolution.Count();
                stats.FinishedResolution = finishedResolution.Count();
                stats.StartedProduction = startedProduction.Count();
                stats.FinishedProduction = finishedProduction.Count();
                stats.StartedPublishing = startedPublishing.Count();
                stats.FinishedPublishing = finishedPublishing.Count();
                stats.ReportFailures = failedReports.Count();

                return stats;
            }
        }



        #region Nested Classes

        /// <summary>
        /// Persisted as text through GenericEnumMapper, so renaming a member changes the stored
        /// value and breaks rows that hold the old name.
        /// </summary>
        public enum TaskExecutionStatus
        {
            WaitingForRetry,
            Enqueued,
            Assigned,
            Running,
            Completed,
            Aborting,
            Aborted,
            Failed,
            Timeout,
            Warning,
            Failing,
            CompletedWithWarning,
            WaitingIncremental,
            Scheduled,
            WaitIncrementalAborted,
            Skipped,
            Delayed,
            Missed,
            Killed,
            Late
        }

        #endregion
    }
}
