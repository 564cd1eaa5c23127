/*
 * Implements the scheduler client in-process: each call is forwarded directly to the scheduler
 * core or to the trigger service, with no other work.
 */
using Garvovex.JaldaRex.Common.Scheduler;
using Garvovex.JaldaRex.Repo.Service;
using System;

namespace Garvovex.JaldaRex.Scheduler
{
    public class LoopbackSchedulerClient : ISchedulerClient
    {
        private readonly ISchedulerCore _schedulerCore;
        private readonly IQuartzTriggerService _quartzTriggerService;

        public LoopbackSchedulerClient(ISchedulerCore schedulerCore, IQuartzTriggerService quartzTriggerService)
        {
            _schedulerCore = schedulerCore;
            _quartzTriggerService = quartzTriggerService;
        }
        
        /// <summary>
        /// Pinging a task goes to the trigger service; aborts and reschedule requests go to the
        /// scheduler core.
        /// </summary>
        public void PingTask(Guid taskId)
        {
            _quartzTriggerService.PingTask(taskId);
        }

        public void AbortExecution(Guid executionId)
        {
            _schedulerCore.AbortTaskExecution(executionId);
        }

        public void RequestReschedule()
        {
            _schedulerCore.RequestReschedule();
        }
    }
}
