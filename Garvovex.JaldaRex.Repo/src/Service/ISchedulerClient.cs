/*
 * Sends scheduler commands: ping a task, abort an execution, or request a reschedule.
 */
using System;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface ISchedulerClient
    {
        void PingTask(Guid taskId);
        void AbortExecution(Guid executionId);

        void RequestReschedule();
    }
}
