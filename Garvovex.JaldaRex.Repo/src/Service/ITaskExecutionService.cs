/*
 * Paged CRUD over task executions, plus queueing. An anonymous task, given by type name and
 * config, returns only a Guid. A task given by TaskIdConfig returns a TaskExecution and can record
 * an optional trigger id.
 */
using System;
using Garvovex.JaldaRex.Common.Scheduler;
using Garvovex.JaldaRex.Common.Task;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface ITaskExecutionService : ICrudPagedService<TaskExecution>
    {
        Guid EnqueueAnonymousTask(string taskType, ITaskConfig taskConfig, SchedulingOptions schedulingOptions);
        TaskExecution EnqueueTask(TaskIdConfig taskConfig, SchedulingOptions schedulingOptions, Guid? triggerId = null);
        TaskExecution Kill(Guid executionId);

        /// <summary>
        /// Takes the authorization, publish-task and task-execution services as arguments, together
        /// with the task id as a string.
        /// </summary>
        IPublishTaskExecutionService GetPublishTaskExecutionService(IAuthorizationService authService,
            IPublishReportTaskService prService, ITaskExecutionService teService, string taskId);
    }
}
