using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Utils
{
    /// <summary>
    /// Reduces an execution status to the four states the designer client polls for:
    /// Running until the request ends, then Completed, Aborted or Failed.
    /// </summary>
    public static class TaskExecutionStatusExtensions
    {
        public static string ToClientExtensionsStatus(this TaskExecution.TaskExecutionStatus status)
        {
            switch (status)
            {
                case TaskExecution.TaskExecutionStatus.Completed:
                case TaskExecution.TaskExecutionStatus.CompletedWithWarning:
                case TaskExecution.TaskExecutionStatus.Warning:
                    return "Completed";
                case TaskExecution.TaskExecutionStatus.Aborted:
                case TaskExecution.TaskExecutionStatus.WaitIncrementalAborted:
                case TaskExecution.TaskExecutionStatus.Killed:
                    return "Aborted";
                case TaskExecution.TaskExecutionStatus.Failed:
                case TaskExecution.TaskExecutionStatus.Timeout:
                case TaskExecution.TaskExecutionStatus.Skipped:
                case TaskExecution.TaskExecutionStatus.Missed:
                    return "Failed";
                default:
                    return "Running";
            }
        }
    }
}
