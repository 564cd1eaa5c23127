/*
 * Quartz job that, when fired, reads the execution id stored in its job data and reports that
 * execution's timeout to the scheduler core.
 */
using System;
using Garvovex.JaldaRex.Common.Scheduler;
using Quartz;

namespace Garvovex.JaldaRex.Scheduler
{
    public class OnExecutionTimeoutJob : IJob
    {
        private readonly ISchedulerCore _schedulerCore;

        public OnExecutionTimeoutJob(ISchedulerCore schedulerCore)
        {
            _schedulerCore = schedulerCore;
        }

        public System.Threading.Tasks.Task Execute(IJobExecutionContext context)
        {
            // Throws if the "executionId" entry is absent or is not a Guid string.
            var executionId = Guid.Parse(context.JobDetail.JobDataMap.Get("executionId").ToString());
            var timeoutType = context.JobDetail.JobDataMap.Get("timeoutType")?.ToString();
            _schedulerCore.OnExecutionTimeout(executionId);
            return System.Threading.Tasks.Task.CompletedTask;
        }
    }
}
