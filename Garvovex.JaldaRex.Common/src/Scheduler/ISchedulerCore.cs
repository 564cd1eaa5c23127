/*
 * Disposable scheduler core that accepts reschedule requests, task execution aborts and execution
 * timeouts.
 */
using System;

namespace Garvovex.JaldaRex.Common.Scheduler
{
    public interface ISchedulerCore: IDisposable
    {
        void RequestReschedule();

        void AbortTaskExecution(Guid taskExecutionId);

        void OnExecutionTimeout(Guid execId);
    }
}
