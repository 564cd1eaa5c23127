using System;
using System.Data;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;
using NHibernate;

namespace Garvovex.JaldaRex.Repo.Service
{
    /// <summary>
    /// A service for task execution progress reporting.
    /// It reports the progress to the repo and updates the repo status.
    /// </summary>
    public class TaskExecutionProgressService : ITaskExecutionProgressService
    {
        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(TaskExecutionProgressService));
        private readonly ISessionManager _sessionManager;

        /// <summary>
        /// Constructor for repo progress reporting service.
        /// </summary>
        /// <param name="sessionManager">Repo session manager.</param>
        public TaskExecutionProgressService(ISessionManager sessionManager)
        {
            if (sessionManager == null) throw new ArgumentNullException("sessionManager");
            _sessionManager = sessionManager;
        }

        /// <summary>
        /// Adds a percentage of completion to a task exeution.
        /// If the percentage reaches 1 the task execution state changes to completed.
        /// </summary>
        /// <param name="executionId">The id of the execution to set.</param>
        /// <param name="progressPct">The progress percentage increment.</param>
        /// <param name="result">Additional information about the execution result. 
        /// Used to determine whether to add new percentage to current state</param>
        /// <param name="tolerance"> Specific tolerance since we use Float datatype for Progress column </param>
        public void AddCompletionPercentage(Guid executionId, float progressPct, object result, float tolerance = 0.0002f)
        {
            _sessionManager.WithSession(session =>
            {
                // The range check runs before the row is read, so an out-of-range increment throws
                // and leaves the execution untouched.
                if (progressPct < 0 || progressPct > 1)
                    throw new ArgumentOutOfRangeException("progressPct", "Progress increase must be in the [0,1] range");

                // LockMode.Upgrade locks the row for the rest of the session, so concurrent
                // progress reports for one execution are applied one after another and no
                // increment is lost between read and write.
                TaskExecution execution = session.Get<TaskExecution>(executionId, LockMode.Upgrade);

                //the execution row may have been removed!
                if (execution == null)
                    return;

                //update heart beat
                DateTime nowUtc = DateTime.UtcNow;
                float oldProgress = execution.Progress;
                // Progress adds up across calls. For example, 0.25 + 0.25 + 0.5 reaches 1 and
                // completes the run. Float sums can land slightly off 1, which is why completion
                // is tested with the tolerance.
                float newProgress = oldProgress + progressPct;

                //If completed with warning, change status
                if ((result != null) && (result.ToString() == TaskExecution.TaskExecutionStatus.CompletedWithWarning.ToString())
                    && (execution.Status == TaskExecution.TaskExecutionStatus.Assigned || execution.Status == TaskExecution.TaskExecutionStatus.Running))
                {
                    execution.LastHearthBeat = nowUtc;
                    execution.Status = TaskExecution.TaskExecutionStatus.Warning;
                }
                // Statuses not listed here, such as Completed or Failed, leave the row unchanged,
                // so progress reported after the run ended is ignored.
                switch (execution.Status)
                {
                    //assume that if execution is being aborted, it may not be aborted cleanly (because of other execution steps)
                    case TaskExecution.TaskExecutionStatus.Aborting:
                        execution.LastHearthBeat = nowUtc;
                        break;
                    case TaskExecution.TaskExecutionStatus.Assigned:
                    case TaskExecution.TaskExecutionStatus.Running:
                        execution.LastHearthBeat = nowUtc;

                        // The run counts as finished within tolerance of 1 or above it, and
                        // progress is then clamped to exactly 1. With the default 0.0002, a sum of
                        // 0.9999 completes.
                        if (Math.Abs(newProgress - 1) < tolerance || newProgress > 1)
                        {
                            execution.Status = TaskExecution.TaskExecutionStatus.Completed;
                            execution.Completed = nowUtc;
                            execution.Progress = 1;
                        }
                        else
                        {
                            // Assigned moves to Running on the first report that does not finish
                            // the run.
                            execution.Status = TaskExecution.TaskExecutionStatus.Running;
                            execution.Progress = newProgress;
                        }
                        break;
                    // Once a step has warned or failed, the run can only finish as
                    // CompletedWithWarning. An unfinished Failing run moves to Warning once a
                    // completion share is added.
                    case TaskExecution.TaskExecutionStatus.Warning:
                    case TaskExecution.TaskExecutionStatus.Failing:
                        if (Math.Abs(newProgress - 1) < tolerance || newProgress > 1)
                        {
                            execution.Status = TaskExecution.TaskExecutionStatus.CompletedWithWarning;
                            execution.Completed = nowUtc;
                            execution.Progress = 1;
                        }
                        else
                        {
                            execution.Status = TaskExecution.TaskExecutionStatus.Warning;
                            execution.Progress = newProgress;
                        }
                        break;
                }
            }, IsolationLevel.ReadCommitted);
        }

        /// <summary>
        /// Adds a overall percentage to a task execution when an error occurs
        /// If any valid progress has been recorded the state changes to Failed.
        /// </summary>
        /// <param name="executionId">The id of the execution with errors.</param>
        /// <param name="progressPct">The progress percentage increment.</param>
        /// <param name="failure">A failure object with additional information about the error.</param>
        /// <param name="tolerance"> Specific tolerance since we use Float datatype for Progress column </param>
        public void AddFailurePercentage(Guid executionId, float progressPct, Exception failure, float tolerance = 0.0002f)
        {
            TaskExecution.TaskExecutionStatus newStatus;

            _sessionManager.WithSession(session =>
            {
                TaskExecution execution = session.Get<TaskExecution>(executionId, LockMode.Upgrade);

                //the execution row may have been removed!
                if (execution == null)
                    return;

                // update heart beat

                DateTime nowUtc = DateTime.UtcNow;

                float oldProgress = execution.Progress;
                float newProgress = oldProgress + progressPct;

                // Unlike the completion path, Completed is handled here. A failure reported after
                // completion adds to a progress of 1, goes past 1 and turns the run into
                // CompletedWithWarning.
                switch (execution.Status)
                {
                    //assume that if execution is being aborted, it may not be aborted cleanly (because of other execution steps)
                    case TaskExecution.TaskExecutionStatus.Aborting:
                        execution.LastHearthBeat = nowUtc;
                        break;
                    case TaskExecution.TaskExecutionStatus.Assigned:
                    case TaskExecution.TaskExecutionStatus.Running:
                    case TaskExecution.TaskExecutionStatus.Completed:
                        execution.LastHearthBeat = nowUtc;
                        if (Math.Abs(newProgress - 1) < tolerance || newProgress > 1)
                        {
                            // If this failure is the only progress recorded, the run ends as
                            // Failed. Otherwise the work of earlier steps stands and the run ends
                            // as CompletedWithWarning. For example, 0 + 1.0 gives Failed, while
                            // 0.6 + 0.4 gives CompletedWithWarning.
                            newStatus = (Math.Abs(oldProgress) < 0.0001f) ? TaskExecution.TaskExecutionStatus.Failed : TaskExecution.TaskExecutionStatus.CompletedWithWarning; // ButFailed, however created PDF or any other extraoutput!
                            execution.Status = newStatus;
                            execution.Completed = nowUtc;
                            execution.Progress = 1;
                        }
                        else if (Math.Abs(oldProgress) < 0.00001f)
                        {
                            execution.Status = TaskExecution.TaskExecutionStatus.Failing;
                            execution.Progress = newProgress;
                        }
                        else
                        {
                            execution.Status = TaskExecution.TaskExecutionStatus.Warning;
                            execution.Progress = newProgress;
                        }
                        break;
                    // Failing means only failures have been recorded so far, so finishing from
                    // here gives Failed.
                    case TaskExecution.TaskExecutionStatus.Failing:
                        if (Math.Abs(newProgress - 1) < tolerance || newProgress > 1)
                        {
                            execution.Status = TaskExecution.TaskExecutionStatus.Failed;
                            execution.Completed = nowUtc;
                            execution.Progress = 1;
                        }
                        else
                        {
                            execution.Status = TaskExecution.TaskExecutionStatus.Failing;
                            execution.Progress = newProgress;
                        }
                        break;
                    // A run that already holds successful progress finishes as
                    // CompletedWithWarning even when the last share is a failure.
                    case TaskExecution.TaskExecutionStatus.Warning:
                        if (Math.Abs(newProgress - 1) < tolerance || newProgress > 1)
                        {
                            execution.Status = TaskExecution.TaskExecutionStatus.CompletedWithWarning;
                            execution.Completed = nowUtc;
                            execution.Progress = 1;
                        }
                        else
                        {
                            execution.Status = TaskExecution.TaskExecutionStatus.Warning;
                            execution.Progress = newProgress;
                        }
                        break;
                }
            }, IsolationLevel.ReadCommitted);
        }

        /// <summary>
        /// Sets a task execution as aborted.
        /// If the task has already terminated with a status the abort mechanism ignores the call.
        /// </summary>
        /// <param name="executionId">The id of the execution to set.</param>
        public void SetAborted(Guid executionId)
        {
            _sessionManager.WithSession(session =>
            {
                TaskExecution execution = null;

                // Only a failure to read the row is caught. It is logged and the abort is skipped
                // instead of being thrown to the caller.
                try
                {
                    execution = session.Get<TaskExecution>(executionId, LockMode.Upgrade);
                }
                catch (Exception ex)
                {
                    _log.WarnFormat("Cannot abort execution {0} :{1}", executionId, ex.Message);
					return;
                }

                //the execution row may have been removed!
                if (execution == null)
                    return;

                // Terminal statuses are kept, so a late abort cannot overwrite the recorded
                // outcome.
                switch (execution.Status)
                {
                    case TaskExecution.TaskExecutionStatus.Completed:
                    case TaskExecution.TaskExecutionStatus.Aborted:
                    case TaskExecution.TaskExecutionStatus.Failed:
                    case TaskExecution.TaskExecutionStatus.Timeout:
                    case TaskExecution.TaskExecutionStatus.CompletedWithWarning:
                        _log.DebugFormat("Called AbortTaskExecution method for execution {0} when its status was already timed out/failed/aborted or completed.",
                                            executionId, new NPLoggingContext { TaskId = (execution.Task == null) ? null : (Guid?)(execution.Task.Id), ExecutionId = executionId });
                        return;
                    default:
                        // The warning log is saved through the same session as the status change
                        // below.
                        OnExecutionLog(session, executionId, TaskExecutionLogLevel.Warn, string.Format("Aborting task execution {0}.", executionId));
                        execution.Status = TaskExecution.TaskExecutionStatus.Aborted;
                        execution.Progress = 1;
                        execution.Completed = DateTime.UtcNow;
                        break;
                }
            }, IsolationLevel.ReadCommitted);
        }

        /// <summary>
        /// Resets a task execution if it was running and it was in execution state.
        /// </summary>
        /// <param name="executionId">The id of the execution to set.</param>
        public void ResetExecution(Guid executionId)
        {
            _sessionManager.WithSession(session =>
            {
                TaskExecution execution = null;

                try
                {
                    execution = session.Get<TaskExecution>(executionId, LockMode.Upgrade);
                }
                catch (Exception ex)
                {
                    _log.WarnFormat("Cannot reset execution {0} :{1}", executionId, ex.Message);
					return;
                }

                //the execution row may have been removed!
                if (execution == null)
                    return;

                // Progress is cleared in both branches: a retried run starts again from 0, and a
                // run out of retries is marked Failed with 0 progress.
                execution.Progress = 0;

                // For example, with MaxRetry 3 the resets at RetryCount 0, 1 and 2 re-enqueue the
                // run, and the fourth reset marks it Failed.
                if (execution.RetryCount < execution.MaxRetry)
                {
                    execution.RetryCount += 1;
                    execution.Status = TaskExecution.TaskExecutionStatus.Enqueued;
                    execution.AddTaskExecutionLog(new TaskExecutionLog { Description = "Execution reset by scheduler startup", Level = TaskExecutionLogLevel.Info });
                }
                else
                {
                    execution.Status = TaskExecution.TaskExecutionStatus.Failed;
                    execution.Completed = DateTime.UtcNow;
                    execution.AddTaskExecutionLog(new TaskExecutionLog { Description = "Exceeded maximum number of retries", Level = TaskExecutionLogLevel.Warn });
                }
            }, IsolationLevel.ReadCommitted);
        }

        /// <summary>
        /// Sets a task execution as timed out.
        /// If the task has already terminated with a status transition the call will be ignored.
        /// </summary>
        /// <param name="executionId">The id of the execution to set.</param>
        public void TimeoutExecution(Guid executionId)
        {
            _sessionManager.WithSession(session =>
            {
                TaskExecution execution = session.Get<TaskExecution>(executionId, LockMode.Upgrade);

                //the execution row may have been removed!
                if (execution == null)
                    return;

                // A run that had started is recorded as Aborted, while one still waiting in the
                // queue or for a retry is recorded as Timeout.
                switch (execution.Status)
                {
                    case TaskExecution.TaskExecutionStatus.Assigned:
                    case TaskExecution.TaskExecutionStatus.Running:
                        execution.Status = TaskExecution.TaskExecutionStatus.Aborted;
                        execution.Completed = DateTime.UtcNow;
                        break;
                    case TaskExecution.TaskExecutionStatus.Enqueued:
                    case TaskExecution.TaskExecutionStatus.WaitingForRetry:
                        execution.Status = TaskExecution.TaskExecutionStatus.Timeout;
                        execution.Completed = DateTime.UtcNow;
                        break;
                    //assume that even if execution is being aborted, it can be timed out (bacause of other execution steps)
                    case TaskExecution.TaskExecutionStatus.Aborting:
                        execution.Status = TaskExecution.TaskExecutionStatus.Aborted;
                        execution.Completed = DateTime.UtcNow;
                        break;
                    case TaskExecution.TaskExecutionStatus.Aborted:
                    case TaskExecution.TaskExecutionStatus.Completed:
                    case TaskExecution.TaskExecutionStatus.Timeout:
                    case TaskExecution.TaskExecutionStatus.Failed:
                        _log.WarnFormat("Called OnExecutionRunTimeout method for execution {0} when its status was already timed out/failed/aborted or completed.",
                                            executionId, new NPLoggingContext { TaskId = execution.Task.Id, ExecutionId = executionId });
                        return;
                }
            }, IsolationLevel.ReadCommitted);
        }

        /// <summary>
        /// Records a task execution log inside the time repo.
        /// </summary>
        /// <param name="executionId">The id of the execution to set.</param>
        /// <param name= "level"> A level that defines the log importance. </param>
        /// <param name= "description"> A text describing the log content.</param>
        public void OnExecutionLog(Guid executionId, TaskExecutionLogLevel level, string description)
        {
            // This public overload opens its own session. SetAborted calls the private overload so
            // the log shares its session.
            _sessionManager.WithSession(session => OnExecutionLog(session, executionId, level, description), IsolationLevel.ReadCommitted);
        }

        private void OnExecutionLog(ISession session, Guid executionId, TaskExecutionLogLevel level, string description)
        {
            // An empty id refers to no execution, so nothing is logged.
            if (executionId == Guid.Empty)
            {
                return;
            }

            // The row lock orders log writes with concurrent status updates on the same execution.
            TaskExecution execution = session.Get<TaskExecution>(executionId, LockMode.Upgrade);
            var log = new TaskExecutionLog {TaskExecution = execution, Level = level, Description = description};
            session.Save(log);
        }
    }
}
