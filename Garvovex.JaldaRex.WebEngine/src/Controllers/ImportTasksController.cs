/*
 * Exposes HTTP endpoints under npe/tasks/import for import tasks. Plain create, read, update,
 * delete and paging are handed to one generic paged controller built from the import task service.
 * Beyond that it offers an enable toggle, an immediate run queued through the task execution
 * service, a plain-text download of one execution's log lines, and CRUD on the time-based triggers
 * of a single task. Each trigger request builds its own trigger controller from a trigger service
 * scoped to the task id, and each trigger write then pings the scheduler client for that task.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using NHibernate;
using NHibernate.Util;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Common.Scheduler;
using Garvovex.JaldaRex.Common.Task;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.WebEngine.Model;

namespace Garvovex.JaldaRex.WebEngine.Controllers
{
    [Authorize]
    [RoutePrefix("npe/tasks/import")]
    public class ImportTasksController : ApiController
    {
        private readonly ICrudPagedController<ImportFiltersAndRecipientsTask, Repo.Model.ImportFiltersAndRecipientsTask> _crudPagedController;
        private readonly HttpHelper _httpHelper;
        private readonly ITaskExecutionService _taskExecutionService;
        private readonly IImportTaskService _service;
        private readonly CrudPagedController<TimeBasedTrigger, Repo.Model.TimeBasedTrigger>.Factory _timeBasedTriggerPagedControllerFactory;
        private readonly ISchedulerClient _schedulerClient;

        public ImportTasksController(IImportTaskService service, CrudPagedController<ImportFiltersAndRecipientsTask, Repo.Model.ImportFiltersAndRecipientsTask>.Factory pagedControllerFactory,
            CrudPagedController<TimeBasedTrigger, Repo.Model.TimeBasedTrigger>.Factory timeBasedTriggerPagedControllerFactory, 
            HttpHelper httpHelper, ITaskExecutionService taskExecutionService, ISchedulerClient schedulerClient)
        {
            // The factory is called once, with the import task service, so every task route shares
            // this one paged controller. The service is also kept so that per-task trigger
            // services can be built later.
            _crudPagedController = pagedControllerFactory(service);
            _service = service;
            _timeBasedTriggerPagedControllerFactory = timeBasedTriggerPagedControllerFactory;
            _httpHelper = httpHelper;
            _taskExecutionService = taskExecutionService;
            _schedulerClient = schedulerClient;
        }

        [Route("")]
        [HttpGet]
        public HttpResponseMessage Get(int page, int count, string orderBy)
        {
            return _crudPagedController.Get(Request, page, count, orderBy);
        }

        [Route("{id}")]
        public HttpResponseMessage Get(Guid id)
        {
            return _crudPagedController.Get(Request, id);
        }

        [Route("")]
        [HttpPost]
        public HttpResponseMessage Post(ImportFiltersAndRecipientsTask viewModel)
        {
            return _crudPagedController.Post(Request, viewModel);
        }

        [Route("{id}")]
        [HttpPut]
        public HttpResponseMessage Put(Guid id, ImportFiltersAndRecipientsTask viewModel)
        {
            return _crudPagedController.Put(Request, id, viewModel);
        }

        [Route("{id}")]
        [HttpDelete]
        public HttpResponseMessage Delete(Guid id)
        {
            return _crudPagedController.Delete(Request, id);
        }

        [Route("{id}/enable")]
        [HttpPut]
        public HttpResponseMessage Enable(Guid id, ImportFiltersAndRecipientsTask viewModel)
        {
            // ChangeAction copies only the Enabled flag from the posted view model (tv) onto the
            // stored entity (td), so other fields in the body are not written by this route.
            return _crudPagedController.ChangeAction(Request, id, viewModel, (tv, td) =>
            {
                td.Enabled = tv.Enabled;
            });
        }

        [Route("{id}/run")]
        [HttpPost]
        public HttpResponseMessage RunNow(Guid id)
        {
            // Queues the task with default scheduling options and answers with the new execution's
            // Id, wrapped by the helper with this error message.
            return _httpHelper.WithErrorHandling(Request, "No feedback from scheduler",
                () => _taskExecutionService.EnqueueTask(new TaskIdConfig { TaskId = id }, new SchedulingOptions()).Id);
        }

        /// <summary>
        /// The route id is the id of a task execution, not of a task, and it names both the record
        /// read and the file.
        /// </summary>
        [Route("logs/{id}/download")]
        [HttpGet]
        public HttpActionResultWithErrorHandling<bool> DownloadLastTaskExecutionLog(Guid id)
        {
            // The "N" format writes the Guid as 32 hex digits with no hyphens, so the file is
            // named from those digits plus ".txt".
            var fileName = id.ToString("N") + ".txt";
            var actionResult = new HttpActionResultWithErrorHandling<bool>(Request, () =>
            {
                var sb = new StringBuilder();
                // The log entries are read inside a session at ReadCommitted isolation, and the
                // builder collects them for use after the session ends.
                _httpHelper.SessionManager.WithSession(s =>
                {
                    var taskExecution = s.Load<Repo.Model.TaskExecution>(id);
                    // A null result ends the download with a FileNotFoundException that names the
                    // requested id.
                    if (taskExecution == null)
                        throw new FileNotFoundException(
                            $"The log with task execution id {id} could not be found.");

                    // With no log entries the builder stays empty, so the download is an empty
                    // text file rather than an error.
                    if (!taskExecution.TaskExecutionLogs.Any())
                        return;
                    // Entries are written oldest first by their Created value, with one
                    // Description on each line.
                    taskExecution.TaskExecutionLogs.OrderBy(tel => tel.Created)
                        .Select(t => t.Description)
                        .ForEach(d => sb.AppendLine(d));
                }, IsolationLevel.ReadCommitted);

                // The text is encoded as UTF-8 and placed in a memory stream, which is set to its
                // start before FileResult sends it under the file name built above.
                var byteArray = System.Text.Encoding.UTF8.GetBytes(sb.ToString());
                var stream = new MemoryStream(byteArray);

                if (stream.CanSeek)
                    stream.Seek(0, SeekOrigin.Begin);

                return new FileResult(stream, fileName);
            });

            return actionResult;
        }

        /// <summary>
        /// A new trigger controller is made on each call, bound to a trigger service for this task
        /// id, so trigger reads and writes only reach that task's triggers.
        /// </summary>
        private CrudPagedController<TimeBasedTrigger, Repo.Model.TimeBasedTrigger> CreateTriggerController(Guid taskId)
        {
            var service = _service.GetTriggerService(taskId);
            var pagedController = _timeBasedTriggerPagedControllerFactory.Invoke(service);

            return pagedController;
        }

        [Route("{taskId}/triggers")]
        public HttpResponseMessage GetTriggers(Guid taskId, int page, int count, string orderBy)
        {
            return CreateTriggerController(taskId).Get(Request, page, count, orderBy);
        }

        [Route("{taskId}/triggers/{id}")]
        public HttpResponseMessage GetTrigger(Guid taskId, Guid id)
        {
            return CreateTriggerController(taskId).Get(Request, id);
        }

        [Route("{taskId}/triggers")]
        [HttpPost]
        public HttpResponseMessage PostTrigger(Guid taskId, TimeBasedTrigger t)
        {
            var response = CreateTriggerController(taskId).Post(Request, t);
            // The ping is sent after the write has been attempted and whatever the response holds,
            // so the scheduler can pick up the task's changed triggers.
            _schedulerClient.PingTask(taskId);
            return response;
        }

        [Route("{taskId}/triggers/{id}")]
        [HttpPut]
        public HttpResponseMessage PutTrigger(Guid taskId, Guid id, TimeBasedTrigger viewModel)
        {
            var response = CreateTriggerController(taskId).Put(Request, id, viewModel);
            _schedulerClient.PingTask(taskId);
            return response;
        }

        [Route("{taskId}/triggers/{id}/enable")]
        [HttpPut]
        public HttpResponseMessage EnableTriggers(Guid taskId, Guid id, TimeBasedTrigger viewModel)
        {
            // This makes the same full Put as PutTrigger, so the whole posted trigger is written,
            // not only its enabled state.
            var response = CreateTriggerController(taskId).Put(Request, id, viewModel);
            _schedulerClient.PingTask(taskId);
            return response;
        }

        [Route("{taskId}/triggers/{id}")]
        [HttpDelete]
        public HttpResponseMessage DeleteTrigger(Guid taskId, Guid id)
        {
            var response = CreateTriggerController(taskId).Delete(Request, id);
            _schedulerClient.PingTask(taskId);
            return response;
        }
    }
}
