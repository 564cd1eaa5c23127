/*
 * Offers the execution operations for one publish report task, whose id is held as a string given
 * at construction. Listing, running and killing each load the task and check an app-scoped
 * permission on the task's App in the PublishReportTask section. Listing needs View, while running
 * and killing both need RunNow. Running hands the task id and priority to the execution service's
 * queue. Killing additionally requires the execution to be among the task's own executions before
 * the execution service stops it.
 */
using Garvovex.JaldaRex.Common.Scheduler;
using Garvovex.JaldaRex.Common.Task;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class PublishTaskExecutionService : BaseCrudService<TaskExecution>, IPublishTaskExecutionService
    {
        private readonly IPublishReportTaskService _publishTaskService;
        private readonly IAuthorizationService _authService;
        private readonly ITaskExecutionService _executionService;
        private readonly string _taskId;

        /// <summary>
        /// Exposes the raw string id as given, without parsing.
        /// </summary>
        public string TaskId => _taskId;

        public PublishTaskExecutionService(ISessionManager sessionManager,
            QueryUtils queryUtils, 
            IAuthorizationService authService, 
            IPublishReportTaskService publishTaskService,
            ITaskExecutionService teService,
            string taskId) : base(sessionManager, queryUtils)
        {
            _taskId = taskId;
            _publishTaskService = publishTaskService;
            _authService = authService;
            _executionService = teService;
        }

        public override DataPage<TaskExecution> GetDataList(int offset = 0, int limit = 50, IList<KeyValuePair<string, bool>> sorting = null, QueryFilter[] filters = null)
        {
            // Guid.Parse throws FormatException on a malformed id, whereas Run and Kill convert
            // through QueryUtils.ConvertToGuid.
            var taskId = Guid.Parse(_taskId);
            var task = _publishTaskService.Get(taskId);
            // A task that is not found skips the permission check and goes straight to the
            // execution query.
            if (task != null && !_authService.HasAppPermission(task.App.Id, ActionSection.PublishReportTask, ActionName.View))
            {
                throw new ServiceException(
                    string.Format("User has no rights to view the task executions for appId: {0}", task.App.Id),
                    ServiceExceptionCode.Forbidden);
            }
            var query = GetSession().QueryOver<TaskExecution>();
            // Restricts the listing to executions whose Task has this id before paging, sorting
            // and the caller's filters are applied.
            query.Where(e => e.Task.Id == taskId);
            return QueryUtils.GetDataList(query, offset, limit, sorting, filters);
        }

        /// <summary>
        /// A null priority is passed on unchanged in SchedulingOptions.
        /// </summary>
        public TaskExecution Run(int? priority)
        {
            var realId = QueryUtils.ConvertToGuid(_taskId);
            var task = _publishTaskService.Get(realId);
            if (task == null)
            {
                throw new ServiceException("A task with the given id does not exist", ServiceExceptionCode.ResourceNotFound);
            }
            if (!_authService.HasAppPermission(task.App.Id, ActionSection.PublishReportTask, ActionName.RunNow))
            {
                throw new ServiceException(
                    string.Format("User has no rights to run the task execution for appId: {0}", task.App.Id),
                    ServiceExceptionCode.Forbidden);
            }
            // Enqueues by task id only; the returned TaskExecution is whatever the execution
            // service creates for the queued run.
            return _executionService.EnqueueTask(new TaskIdConfig { TaskId = task.Id },
                                                 new SchedulingOptions { Priority = priority });
        }

        /// <summary>
        /// Killing is governed by the RunNow action, the same right used to start a run.
        /// </summary>
        public TaskExecution Kill(string id)
        {
            var taskId = QueryUtils.ConvertToGuid(_taskId,
                                                        "Given Task Id is not a valid GUID");
            var task = _publishTaskService.Get(taskId);
            if (task == null)
            {
                throw new ServiceException("A task with the given id does not exist",
                                           ServiceExceptionCode.ResourceNotFound);
            }
            if (!_authService.HasAppPermission(task.App.Id, ActionSection.PublishReportTask, ActionName.RunNow))
            {
                throw new ServiceException(
                    string.Format("User has no rights to kill the task execution for appId: {0}", task.App.Id),
                    ServiceExceptionCode.Forbidden);
            }

            // The id of the execution to kill is converted separately from the task id.
            var execId = QueryUtils.ConvertToGuid(id);
            // Only executions in this task's own collection are accepted, so an execution id of
            // another task is reported as not found even if the user has rights on that other
            // task.
            if (task.TaskExecutions.All(e => e.Id != execId))
            {
                throw new ServiceException("Exectution not found for the given task.", ServiceExceptionCode.ResourceNotFound);
            }

            // Looks the execution up again through the execution service, which raises its own
            // not-found error before Kill is called.
            var execution = _executionService.Get(execId);
            if (execution == null)
            {
                throw new ServiceException("A task execution with the given id does not exist", ServiceExceptionCode.ResourceNotFound);
            }
            return _executionService.Kill(execId);
        }
    }

}
