/*
 * Creates TaskExecution rows for the scheduler and asks the scheduler client to reschedule once
 * each row is saved. Both enqueue paths stop when the license service says the scheduler cannot
 * run. They fill priority, retry count and retry delay from the scheduling options or from
 * defaults, and store the task config as JSON. EnqueueTask also checks that the task exists and is
 * enabled, and that an app task's app is enabled, and it counts trigger firings. Kill aborts an
 * execution and all of its descendants.
 */
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Utils;
using Garvovex.JaldaRex.Common.Configuration;
using Garvovex.JaldaRex.Common.Scheduler;
using Garvovex.JaldaRex.Common.Task;
using NHibernate;
using NHibernate.Linq;
using Newtonsoft.Json;
using System;
using System.Data;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class TaskExecutionService : BaseCrudService<TaskExecution>, ITaskExecutionService
    {
        private readonly ISchedulerClient _schedulerClient;
        private readonly ILicenseService _licenseService;
        private readonly Options _options;

        public TaskExecutionService(ISessionManager sessionManager, QueryUtils queryUtils,
            ISchedulerClient schedulerClient, ILicenseService licenseService, Options options) : base(sessionManager, queryUtils)
        {
            _schedulerClient = schedulerClient;
            _licenseService = licenseService;
            _options = options;
        }

        public Guid EnqueueAnonymousTask(string taskType, ITaskConfig taskConfig, SchedulingOptions schedulingOptions)
        {
            if (!_licenseService.CanSchedulerRun())
            {
                throw new LicenseServiceException("Cannot run task due to license violations", ServiceExceptionCode.WrongLef);
            }

            // The reschedule request below is made only after WithSession has returned the new id.
            var executionId = GetSessionManager().WithSession(session =>
            {
                // An unset priority becomes 500, an unset retry count the configured default, and
                // an unset retry delay 0; an anonymous execution has no Task or Parent, only a
                // type name.
                var execution = new TaskExecution()
                {
                    Task = null,
                    TaskType = taskType,
                    Priority = schedulingOptions.Priority ?? 500,
                    MaxRetry = schedulingOptions.MaxRetry ?? _options.SchedulerTaskMaxRetryDefault,
                    WaitBeforeRetry = schedulingOptions.WaitBeforeRetry ?? 0,
                    Parent = null,
                    Config = JsonConvert.SerializeObject(taskConfig)
                };

                session.Save(execution);
                return execution.Id;

            }, IsolationLevel.ReadCommitted);

            _schedulerClient.RequestReschedule();

            return executionId;
        }

        public TaskExecution EnqueueTask(
          TaskIdConfig taskConfig,
            SchedulingOptions schedulingOptions,
            Guid? triggerId)
        {
            if (!_licenseService.CanSchedulerRun())
            {
                throw new LicenseServiceException("Cannot run task due to license violations", ServiceExceptionCode.WrongLef);
            }

            // A default Guid task id is rejected before any session work starts.
            if (taskConfig.TaskId == default(Guid))
                throw new Exception("TaskId not defined");

            Func<ISession, TaskExecution> doInSession = session =>
             {
                 var task = session.Get<Task>(taskConfig.TaskId);

                 if (task == null)
                     throw new Exception($"Task {taskConfig.TaskId} cannot be enqueued because it does not exist");

                 if (!task.Enabled)
                     throw new Exception($"Task {task.Id} cannot be enqueued because it is not enabled");

                 // An AppTask also needs its owning App to be enabled.
                 if (task is AppTask appTask && !appTask.App.Enabled)
                     throw new Exception($"Task {task.Id} cannot be enqueued because its App is not enabled");


                 Trigger trigger = null;

                 if (triggerId.HasValue)
                 {
                     // Load returns a proxy without a query, so the trigger row is read only when
                     // its counters are updated below.
                     trigger = session.Load<Trigger>(triggerId.Value);
                 }

                 var execution = new TaskExecution()
                 {
                     Task = task,
                     Trigger = trigger,
                     TaskType = task.TaskType,
                     Priority = schedulingOptions.Priority ?? 500,
                     MaxRetry = schedulingOptions.MaxRetry ?? _options.SchedulerTaskMaxRetryDefault,
                     WaitBeforeRetry = schedulingOptions.WaitBeforeRetry ?? 0,
                     Parent = null,
                     Config = JsonConvert.SerializeObject(taskConfig)
                 };

                 session.Save(execution);

                 // Each enqueue counts as one firing, e.g. FiresCount 3 becomes 4, and LastRun is
                 // set to the current UTC time.
                 if (trigger != null)
                 {
                     trigger.FiresCount += 1;
                     trigger.LastRun = DateTime.UtcNow;
                 }

                 return execution;
             };

            TaskExecution execution;

            // When a session is already open the work joins it; otherwise it runs in its own
            // read-committed session.
            if (HasSession())
            {
                var session = GetSession();
                execution = doInSession(session);
            }
            else
            {
                execution = GetSessionManager().WithSession(doInSession, IsolationLevel.ReadCommitted);
            }


            // Requested on both paths, after the execution has been saved.
            _schedulerClient.RequestReschedule();


            return execution;
        }

        public TaskExecution Kill(Guid executionId)
        {
            var session = GetSession();

            var execution = session.Get<TaskExecution>(executionId);

            if (execution != null)
            {
                // Children are killed first, depth first, before this execution's abort is
                // requested.
                foreach (var subexecution in execution.Children)
                {
                    Kill(subexecution.Id);
                }

                _schedulerClient.AbortExecution(executionId);
            }

            // An unknown id returns null without contacting the scheduler.
            return execution;
        }

        public IPublishTaskExecutionService GetPublishTaskExecutionService(IAuthorizationService authService, IPublishReportTaskService prService,
            ITaskExecutionService teService, string taskId)
        {
            // Builds a new publish execution service on each call, sharing this service's session
            // manager and query utilities.
            return new PublishTaskExecutionService(GetSessionManager(), QueryUtils, authService, prService, teService, taskId);
        }
    }
}
