namespace Garvovex.JaldaRex.Repo.Model
{
    /// <summary>
    /// The final states of an on-demand request. An on-demand request records its state as a
    /// TaskExecutionStatus, so each member has the value of the execution status it stands for.
    /// </summary>
    public enum OnDemandRequestStatus
    {
        Completed = (int)TaskExecution.TaskExecutionStatus.Completed,
        Aborted = (int)TaskExecution.TaskExecutionStatus.Aborted,
        Faulted = (int)TaskExecution.TaskExecutionStatus.Failed
    }
}
