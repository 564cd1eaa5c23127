/*
 * Serves the HTTP API for publish report tasks: paging and filtering tasks, CRUD on a single task,
 * enabling tasks, running and killing executions, and CRUD on each task's reports, conditions,
 * recipients, time-based triggers, destinations and email message. The constructor builds the
 * task-level paged, subset and CRUD helper controllers once, around the one task service. Each
 * per-task sub-resource endpoint instead asks the task service for a service scoped to the route's
 * task id, then wraps it in a fresh helper controller from a stored factory. Task updates, task
 * enables, enabling many tasks and every trigger change notify the scheduler client by task id
 * after the data call returns. Run and kill go through an execution service resolved for the task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using AutoMapper;
using NHibernate.Util;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.WebEngine.Controllers.API;
using Garvovex.JaldaRex.WebEngine.Model;
using CRUD = Garvovex.JaldaRex.WebEngine.Controllers.CrudPagedController<Garvovex.JaldaRex.WebEngine.Model.PublishReportTask, Garvovex.JaldaRex.Repo.Model.PublishReportTask>;

namespace Garvovex.JaldaRex.WebEngine.Controllers
{
    /// <summary>
    /// All routes share this prefix, and the class-level attribute requires an authenticated caller
    /// for every action; the attributes on the delete-many actions repeat that rule.
    /// </summary>
    [RoutePrefix("npe/tasks/publish")]
    [Authorize]
    public class PublishReportTasksController : ApiController
    {
        /// <summary>
        /// Built once around the task service and shared by single-task get, create, update, enable
        /// and delete, and by the batch enable, disable and delete actions.
        /// </summary>
        private readonly CRUD _crudController;
        /// <summary>
        /// Same controller type as the task CRUD, applied to the task service on each destinations
        /// request rather than stored ready-made.
        /// </summary>
        private readonly CRUD.Factory _destinationControllerFactory;
        /// <summary>
        /// Pairs the email-message view model with the task entity, so the email message is read
        /// from the task record itself.
        /// </summary>
        private readonly CrudPagedController<TaskEmailMessage, Repo.Model.PublishReportTask>.Factory _emailMessageControllerFactory;
        /// <summary>
        /// Supplies the session and error-handling wrappers that the run, kill, destination, email
        /// and attachment endpoints call directly.
        /// </summary>
        private readonly HttpHelper _helper;
        private readonly IMapper _mapper;
        private readonly IAuthorizationService _authorizationService;
        private readonly PagedController<Recipient, Repo.Model.Recipient>.Factory _pagedAvailableRecipientControllerFactory;
        private readonly PagedController<ReportWithAvailableOutputFormats, Repo.Model.Report>.Factory _pagedAvailableReportControllerFactory;
        private readonly PagedController<BareCondition, Repo.Model.Condition>.Factory _pagedAvailableConditionControllerFactory;
        private readonly PagedController<BarePublishReportTask, Repo.Model.PublishReportTask> _pagedController;
        private readonly CrudPagedController<PublishReportTaskRecipient, Repo.Model.PublishReportTaskRecipient>.Factory _pagedRecipientControllerFactory;
        private readonly CrudPagedController<PublishReportTaskReport, Repo.Model.PublishReportTaskReport>.Factory _pagedReportControllerFactory;
        private readonly CrudPagedController<TaskToConditionEvaluation, Repo.Model.TaskToConditionEvaluation>.Factory _pagedConditionControllerFactory;
        /// <summary>
        /// Pages execution records but shapes each one as a bare task row; its data comes from the
        /// running-tasks page method given in the constructor.
        /// </summary>
        private readonly PagedController<BarePublishReportTask, Repo.Model.PublishReportTaskExecution> _runningTasksPagedController;
        private readonly ISchedulerClient _schedulerClient;
        private readonly SubsetController<BarePublishReportTask, Repo.Model.PublishReportTask> _subsetController;
        private readonly ITaskExecutionService _taskExecutionService;
        private readonly IPublishReportTaskService _taskService;
        private readonly CrudPagedController<TimeBasedTrigger, Repo.Model.TimeBasedTrigger>.Factory _timeBasedTriggerPagedControllerFactory;
        private readonly PagedController<AppFolder, Repo.Model.AppFolder>.Factory _pagedAvailableFoldersControllerFactory;

        /// <summary>
        /// Task-level helpers are created here from their factories, while sub-resource factories
        /// are stored, because their services depend on a task id that is known only per request.
        /// </summary>
        public PublishReportTasksController(HttpHelper helper, IMapper mapper, IAuthorizationService authorizationService, IPublishReportTaskService service, ITaskExecutionService taskExecutionService, PagedController<BarePublishReportTask, Repo.Model.PublishReportTask>.Factory pagedControllerFactory, SubsetController<BarePublishReportTask, Repo.Model.PublishReportTask>.Factory subsetControllerFactory, CRUD.Factory crudControllerFactory, PagedController<BarePublishReportTask, Repo.Model.PublishReportTaskExecution>.ActionFactory runningTasksPagedControllerFactory, CrudPagedController<PublishReportTaskReport, Repo.Model.PublishReportTaskReport>.Factory pagedReportControllerFactory, CrudPagedController<TaskToConditionEvaluation, Repo.Model.TaskToConditionEvaluation>.Factory pagedConditionControllerFactory, CrudPagedController<PublishReportTaskRecipient, Repo.Model.PublishReportTaskRecipient>.Factory pagedRecipientControllerFactory, CrudPagedController<TimeBasedTrigger, Repo.Model.TimeBasedTrigger>.Factory timeBasedTriggerPagedControllerFactory, PagedController<ReportWithAvailableOutputFormats, Repo.Model.Report>.Factory pagedAvailableReportControllerFactory, PagedController<BareCondition, Repo.Model.Condition>.Factory pagedAvailableConditionControllerFactory, PagedController<Recipient, Repo.Model.Recipient>.Factory pagedAvailableRecipientControllerFactory, PagedController<AppFolder, Repo.Model.AppFolder>.Factory pagedAvailableFoldersControllerFactory, CRUD.Factory destinationControllerFactory, CrudPagedController<TaskEmailMessage, Repo.Model.PublishReportTask>.Factory emailMessageControllerFactory, ISchedulerClient schedulerClient)
        {
            _helper = helper;
            _mapper = mapper;
            _authorizationService = authorizationService;
            _taskService = service;
            _taskExecutionService = taskExecutionService;
            
            // These three helpers all wrap the same task service, so one instance of each serves
            // every request handled by this controller.
            _crudController = crudControllerFactory(service);
            _pagedController = pagedControllerFactory(service);
            _subsetController = subsetControllerFactory(service);
            
            _pagedReportControllerFactory = pagedReportControllerFactory;
            _pagedConditionControllerFactory = pagedConditionControllerFactory;
            _pagedRecipientControllerFactory = pagedRecipientControllerFactory;
            _timeBasedTriggerPagedControllerFactory = timeBasedTriggerPagedControllerFactory;

            _pagedAvailableReportControllerFactory = pagedAvailableReportControllerFactory;
            _pagedAvailableConditionControllerFactory = pagedAvailableConditionControllerFactory;
            _pagedAvailableRecipientControllerFactory = pagedAvailableRecipientControllerFactory;
            _pagedAvailableFoldersControllerFactory = pagedAvailableFoldersControllerFactory;
            _destinationControllerFactory = destinationControllerFactory;
            _emailMessageControllerFactory = emailMessageControllerFactory;

            // Hands over the running-tasks paging method itself rather than the service, so this
            // controller pages only what that method returns.
            _runningTasksPagedController = runningTasksPagedControllerFactory(service.GetDataPageRunningTasks);
            _schedulerClient = schedulerClient;
        }

        [Route("")]
        public HttpResponseMessage Get(int page, int count, string orderBy)
        {
            // Page, count and orderBy come from the query string; paging rules and the response
            // shape belong to the paged controller.
            return _pagedController.Get(Request, page, count, orderBy);
        }

        [HttpPost]
        [Route("filter")]
        public HttpResponseMessage Filter(FilterRequest filterRequest)
        {
            // Same query as the plain list, but page, count, order and filters come from the body,
            // and the filter list is passed on as an array.
            return _pagedController.Get(Request,
                filterRequest.Page, filterRequest.Count, filterRequest.OrderBy, filterRequest.Filters.ToArray());
        }

        [HttpPost]
        [Route("running/filter")]
        public HttpResponseMessage FilterRunningTasks(FilterRequest filterRequest)
        {
            // Takes the same body shape as task filtering but is answered from the running-tasks
            // page source.
            return _runningTasksPagedController.Get(Request,
                filterRequest.Page, filterRequest.Count, filterRequest.OrderBy, filterRequest.Filters.ToArray());
        }

        [Route("{id}")]
        public HttpResponseMessage Get(Guid id)
        {
            return _crudController.Get(Request, id);
        }

        [Route("")]
        [HttpPost]
        public HttpResponseMessage Post(PublishReportTask t)
        {
            return _crudController.Post(Request, t);
        }

        [HttpPost]
        [Route("notIds")]
        public HttpResponseMessage NotIds(FilterRequest filterRequest)
        {
            return _subsetController.NotIds(Request,
                filterRequest.Ids, filterRequest.Page, filterRequest.Count, filterRequest.OrderBy,
                filterRequest.Filters.ToArray());
        }
        
        [HttpPut]
        [Route("{id}")]
        public HttpResponseMessage Put(Guid id, PublishReportTask viewModel)
        {
            // The update is stored first and the scheduler is pinged afterwards, so it can read
            // the saved task; the ping happens whatever status the update response carries.
            var result = _crudController.Put(Request, id, viewModel);
            _schedulerClient.PingTask(id);
            return result;
        }
        
        [HttpPut]
        [Route("{id}/enable")]
        public HttpResponseMessage Enable(Guid id, PublishReportTask viewModel)
        {
            // The lambda copies only Enabled between the two objects ChangeAction hands it; the
            // ping follows the change.
            var result = _crudController.ChangeAction(Request, id, viewModel, (tv, td) => td.Enabled = tv.Enabled);
            _schedulerClient.PingTask(id);
            return result;
        }

        [HttpPost]
        [Route("enableMany")]
        public HttpResponseMessage EnableMany(Guid[] ids)
        {
            // Every listed id is set enabled in one batch, then each id is pinged in turn; a null
            // array skips the pings through the null-conditional call.
            var result = _crudController.ChangeActionMany(Request, ids, t => t.Enabled = true);
            ids?.ForEach(_schedulerClient.PingTask);
            return result;
        }

        [HttpPost]
        [Route("disableMany")]
        public HttpResponseMessage DisableMany(Guid[] ids)
        {
            return _crudController.ChangeActionMany(Request, ids, t => t.Enabled = false);
        }

        [HttpDelete]
        [Route("{id}")]
        public HttpResponseMessage Delete(Guid id)
        {
            return _crudController.Delete(Request, id);
        }

        [Route("deleteMany")]
        [Authorize]
        [HttpPost]
        public HttpResponseMessage DeleteMany(Guid[] ids)
        {
            return _crudController.DeleteMany(Request, ids);
        }

        [Route("{id}/run")]
        [HttpPost]
        public HttpResponseMessage RunNow(Guid id)
        {
            // Calls Run on the task's execution service and answers with the Id of what it
            // returns; any failure becomes an error response carrying the scheduler message.
            return _helper.WithSessionAndErrorHandling<Guid, Guid>(Request, "No feedback from scheduler", () => GetPublishTaskExecutionService(id).Run(500).Id);
        }

        IPublishTaskExecutionService GetPublishTaskExecutionService(Guid taskId)
        {
            // The execution service receives the authorization service, the task service and
            // itself, with the task id turned into a string.
            return _taskExecutionService.GetPublishTaskExecutionService(_authorizationService, _taskService,
                _taskExecutionService, taskId.ToString());
        }

        [Route("{tid}/executions/{eid}/kill")]
        [HttpPost]
        public HttpResponseMessage KillTaskExecution(Guid tid, Guid eid)
        {
            // The execution id goes to the service as a string, and the service is resolved for
            // the task in the route.
            return _helper.WithSessionAndErrorHandling<TaskExecution, Repo.Model.TaskExecution>(Request, "No feedback from scheduler", () => GetPublishTaskExecutionService(tid).Kill(eid.ToString()));
        }
        
        #region Reports

		/// <summary>
		/// A new helper controller is built on every call, around a report service scoped to the
		/// given task id.
		/// </summary>
		CrudPagedController<PublishReportTaskReport, Repo.Model.PublishReportTaskReport> CreateReportController(Guid taskId)
		{
			var service = _taskService.GetReportService(taskId, false);
			return _pagedReportControllerFactory.Invoke(service);
		}

		[Route("{taskId}/reports")]
		public HttpResponseMessage GetReports(Guid taskId, int page, int count, string orderBy)
		{
			// The cast selects the Get overload that takes filters and passes none, so all of the
			// task's reports are paged.
			return CreateReportController(taskId).Get(Request, page, count, orderBy, (QueryFilter[])null);
		}

		[Route("{taskId}/reports/{id}")]
		public HttpResponseMessage GetReport(Guid taskId, Guid id)
		{
			return CreateReportController(taskId).Get(Request, id);
		}

		[Route("{taskId}/reports")]
		[HttpPost]
		public HttpResponseMessage Post(Guid taskId, PublishReportTaskReport t)
		{
			return CreateReportController(taskId).Post(Request, t);
		}

		[HttpPut]
		[Route("{taskId}/reports/{id}")]
		public HttpResponseMessage Put(Guid taskId, Guid id, PublishReportTaskReport viewModel)
		{
			return CreateReportController(taskId).Put(Request, id, viewModel);
		}

		[HttpPut]
		[Route("{taskId}/reports/{id}/enable")]
		public HttpResponseMessage EnableReport(Guid taskId, Guid id, PublishReportTaskReport viewModel)
		{
			// As with tasks, only Enabled is copied onto the stored report link, and no scheduler
			// ping follows.
			return CreateReportController(taskId).ChangeAction(Request, id, viewModel, (tv, td) => td.Enabled = tv.Enabled);
		}

		[HttpDelete]
		[Route("{taskId}/reports/{id}")]
		public HttpResponseMessage DeleteReport(Guid taskId, Guid id)
		{
			return CreateReportController(taskId).Delete(Request, id);
		}

        [Route("{taskId}/availableReports")]
        public HttpResponseMessage GetAvailableReports(Guid taskId, Guid? taskReportId, int page, int count, string orderBy)
        {
            // Lists the reports offered for this task, using the same paging inputs as the other
            // lists.
            var service = _taskService.GetAvailableReportService(taskId);
            var controller = _pagedAvailableReportControllerFactory.Invoke(service);
            return controller.Get(Request, page, count, orderBy);
        }
        #endregion

        #region Conditions

        /// <summary>
        /// Same per-request pattern as reports, here for the task's condition links.
        /// </summary>
        CrudPagedController<TaskToConditionEvaluation, Repo.Model.TaskToConditionEvaluation> CreateConditionController(Guid taskId)
		{
			var service = _taskService.GetConditionService(taskId, false);
			return _pagedConditionControllerFactory.Invoke(service);
		}

		[Route("{taskId}/conditions")]
		public HttpResponseMessage GetConditions(Guid taskId, int page, int count, string orderBy)
		{
			// Unfiltered page of the task's conditions, chosen by the same null-filter cast as the
			// reports list.
			return CreateConditionController(taskId).Get(Request, page, count, orderBy, (QueryFilter[])null);
		}

		[Route("{taskId}/conditions/{id}")]
		public HttpResponseMessage GetCondition(Guid taskId, Guid id)
		{
			return CreateConditionController(taskId).Get(Request, id);
		}

		[Route("{taskId}/conditions")]
		[HttpPost]
		public HttpResponseMessage Post(Guid taskId, TaskToConditionEvaluation t)
		{
			return CreateConditionController(taskId).Post(Request, t);
		}

		[Route("{taskId}/conditions/{id}")]
		[HttpPut]
		public HttpResponseMessage Put(Guid taskId, Guid id, TaskToConditionEvaluation viewModel)
		{
			return CreateConditionController(taskId).Put(Request, id, viewModel);
		}

		[HttpDelete]
		[Route("{taskId}/conditions/{id}")]
		public HttpResponseMessage DeleteCondition(Guid taskId, Guid id)
		{
			return CreateConditionController(taskId).Delete(Request, id);
		}
        
        [Route("{taskId}/availableConditions")]
        public HttpResponseMessage GetAvailableConditions(Guid taskId, int page, int count, string orderBy)
        {
            var service = _taskService.GetAvailableConditionService(taskId);
            var controller = _pagedAvailableConditionControllerFactory.Invoke(service);
            return controller.Get(Request, page, count, orderBy);
        }
        
        /// <summary>
        /// The defaults let a bare request fetch up to 1000 folders, sorted by name, in one page.
        /// </summary>
        [Route("{taskId}/availableFolders")]
        public HttpResponseMessage GetAvailableFolders(Guid taskId, int page = 1, int count = 1000, string orderBy = "name")
        {
            var service = _taskService.GetAvailableFolderService(taskId);
            var controller = _pagedAvailableFoldersControllerFactory.Invoke(service);
            return controller.Get(Request, page, count, orderBy);
        }

        #endregion

        #region Recipients

        /// <summary>
        /// The recipient service is requested with the task id alone, unlike the report, condition
        /// and trigger builders, which pass an extra flag.
        /// </summary>
        CrudPagedController<PublishReportTaskRecipient, Repo.Model.PublishReportTaskRecipient> CreateRecipientController(Guid taskId)
		{
			var service = _taskService.GetRecipientService(taskId);
			return _pagedRecipientControllerFactory.Invoke(service);
		}

		[Route("{taskId}/recipients")]
		[HttpPost]
		public HttpResponseMessage PostGroup(Guid taskId, PublishReportTaskRecipient t)
		{
			_taskService.GetRecipientService(taskId);
			return CreateRecipientController(taskId).Post(Request, t);
		}

		[HttpPut]
		[Route("{taskId}/recipients/{id}")]
		public HttpResponseMessage PutGroup(Guid taskId, Guid id, PublishReportTaskRecipient viewModel)
		{
			_taskService.GetRecipientService(taskId);
			return CreateRecipientController(taskId).Put(Request, id, viewModel);
		}

		[Route("{taskId}/recipients/{id}/enable")]
		[HttpPut]
		public HttpResponseMessage EnableRecipient(Guid taskId, Guid id, PublishReportTaskRecipient viewModel)
		{
			return CreateRecipientController(taskId).ChangeAction(Request, id, viewModel, (tv, td) => td.Enabled = tv.Enabled);
		}

        [HttpPost]
        [Route("{taskId}/recipients/enableMany")]
        public HttpResponseMessage EnableManyRecipients(Guid taskId, Guid[] ids)
        {
            // Recipient changes do not notify the scheduler; only the task-level and trigger
            // endpoints ping it.
            return CreateRecipientController(taskId).ChangeActionMany(Request, ids, t => t.Enabled = true);
        }

        [HttpPost]
        [Route("{taskId}/recipients/disableMany")]
        public HttpResponseMessage DisableManyRecipients(Guid taskId, Guid[] ids)
        {
            return CreateRecipientController(taskId).ChangeActionMany(Request, ids, t => t.Enabled = false);
        }

        [Route("{taskId}/recipients")]
		public HttpResponseMessage GetGroups(Guid taskId, int page, int count, string orderBy)
		{
			// Lists the task's recipients with no filters; a name filter is applied only on the
			// available-recipients endpoint.
			return CreateRecipientController(taskId).Get(Request, page, count, orderBy, (QueryFilter[])null);
		}

		[Route("{taskId}/recipients/{id}")]
		public HttpResponseMessage GetGroups(Guid taskId, Guid id)
		{
			_taskService.GetRecipientService(taskId);
			return CreateRecipientController(taskId).Get(Request, id);
		}

		[HttpDelete]
		[Route("{taskId}/recipients/{id}")]
		public HttpResponseMessage DeleteGroup(Guid taskId, Guid id)
		{
			_taskService.GetRecipientService(taskId);
			return CreateRecipientController(taskId).Delete(Request, id);
		}

        [HttpPost]
        [Authorize]
        [Route("{taskId}/recipients/deleteMany")]
        public HttpResponseMessage DeleteManyRecipients(Guid taskId, Guid[] ids)
        {
			_taskService.GetRecipientService(taskId);
			return CreateRecipientController(taskId).DeleteMany(Request, ids);
        }

        [Route("{taskId}/availableRecipients")]
        public HttpResponseMessage GetAvailableRecipients(Guid taskId, Guid? taskRecipientId, int page, int count, string orderBy, string name)
        {
			// The available-recipients service is scoped by task and by the optional
			// taskRecipientId, which may be null.
			var service = _taskService.GetAvailableRecipientService(taskId, taskRecipientId);
            var controller = _pagedAvailableRecipientControllerFactory.Invoke(service);
            var queryFilters = new List<QueryFilter>();
            // A null or empty name adds no filter, so an empty array is passed rather than null;
            // for example, name=sales adds one Like filter on Name with the value sales.
            if (!string.IsNullOrEmpty(name))
            {
                queryFilters.Add(new QueryFilter { Field = "Name", Op = Repo.Model.QueryFilterOperation.Like, Value = name, Type = Repo.Model.QueryFilterFieldType.String });
            }


            return controller.Get(Request, page, count, orderBy, queryFilters.ToArray());
        }

        
        #endregion

        #region Triggers

        CrudPagedController<TimeBasedTrigger, Repo.Model.TimeBasedTrigger> CreateTriggerController(Guid taskId)
		{
			// Same per-request pattern, here for the task's time-based triggers.
			var service = _taskService.GetTriggerService(taskId, false);
			return _timeBasedTriggerPagedControllerFactory.Invoke(service);
		}

        /// <summary>
        /// The route carries a taskId, but the action binds no parameters, so every task gets the
        /// same list.
        /// </summary>
        [Route("{taskId}/scheduletypes")]
        public HttpResponseMessage GetScheduleTypes()
        {
            try
            {
                var response = new ActionResponse<Dictionary<int, string>>();
                var values = Enum.GetValues(typeof(Repo.Model.TriggerScheduleType));
                // Each enum value is unboxed to int and keyed to its name, so a member with value
                // 2 becomes key 2. The unboxing needs an int-backed enum, and two names sharing
                // one value would make ToDictionary throw.
                var dic = values.Cast<int>()
				   .ToDictionary(val => val, val => ((Repo.Model.TriggerScheduleType)val).ToString());

                response.Result = dic;
                return Request.CreateResponse(HttpStatusCode.OK, response);
            }            
            catch (Exception ex)
            {
                // Any failure, including the cast or duplicate-key cases, becomes a 500 response
                // carrying only the exception message.
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        [Route("{taskId}/triggers")]
		public HttpResponseMessage GetTriggers(Guid taskId, int page, int count, string orderBy)
		{
			return CreateTriggerController(taskId).Get(Request, page, count, orderBy, (QueryFilter[])null);
		}

		[Route("{taskId}/triggers/{id}")]
		public HttpResponseMessage GetTrigger(Guid taskId, Guid id)
		{
			return CreateTriggerController(taskId).Get(Request, id);
		}

		[HttpPost]
		[Route("{taskId}/triggers")]
		public HttpResponseMessage PostTrigger(Guid taskId, TimeBasedTrigger t)
		{
			// The trigger is saved first, and then the owning task is pinged by the task id, not
			// by the trigger's id.
			var result = CreateTriggerController(taskId).Post(Request, t);
			_schedulerClient.PingTask(taskId);
			return result;
		}

		[Route("{taskId}/triggers/{id}")]
		[HttpPut]
		public HttpResponseMessage PutTrigger(Guid taskId, Guid id, TimeBasedTrigger viewModel)
		{
			var result = CreateTriggerController(taskId).Put(Request, id, viewModel);
			_schedulerClient.PingTask(taskId);
			return result;
		}

		[Route("{taskId}/triggers/{id}/enable")]
		[HttpPut]
		public HttpResponseMessage EnableTriggers(Guid taskId, Guid id, TimeBasedTrigger viewModel)
		{
			// Enable sends the whole trigger through Put rather than copying only Enabled, so the
			// body must carry the full trigger.
			var result = CreateTriggerController(taskId).Put(Request, id, viewModel);
			_schedulerClient.PingTask(taskId);
			return result;
		}

		[HttpDelete]
		[Route("{taskId}/triggers/{id}")]
		public HttpResponseMessage DeleteTrigger(Guid taskId, Guid id)
		{
			// Deleting a trigger also pings its task, so the scheduler can drop that schedule.
			var result = CreateTriggerController(taskId).Delete(Request, id);
			_schedulerClient.PingTask(taskId);
			return result;
		}

        #endregion
        
        #region Destinations

        CRUD CreateDestinationController()
        {
            // Wraps the task service itself, so destinations are read as the task record with the
            // given id, shaped by the task view model.
            return _destinationControllerFactory(_taskService);
        }

        [HttpGet]
        [Route("destinations/{taskid}")]
        public HttpResponseMessage GetDestinations(Guid taskId)
        {
            return CreateDestinationController().Get(Request, taskId);
        }

        [Route("destinations/{taskid}")]
        [HttpPut]
        public HttpResponseMessage UpdateDestinations(HttpRequestMessage request, PublishReportTask t)
        {
            // Uses the bound request parameter instead of Request. The route's task id is not
            // bound to a parameter, so the task is identified only by the body after mapping.
            return _helper.WithSessionAndErrorHandling<PublishReportTask, Repo.Model.PublishReportTask>(request, "Id not found", () =>
            {
                // The view model is mapped to a new entity, the service applies its destinations,
                // and the same entity goes back to the helper, whose type arguments pair it with
                // the view model type.
                Repo.Model.PublishReportTask taskEntity = _mapper.Map<Repo.Model.PublishReportTask>(t);
                _taskService.UpdateDestinations(taskEntity);
                return taskEntity;
            });
        }

        #endregion
        #region SMTP Related
        
        CrudPagedController<TaskEmailMessage, Repo.Model.PublishReportTask> CreateTaskEmailMessageController()
        {
            // The factory is applied to the task service, so Get looks up the email message by
            // task id on the task record.
            return _emailMessageControllerFactory(_taskService);
        }

        [HttpGet]
        [Route("emailmessage/{taskid}")]
        public HttpResponseMessage GetEmailMessage(Guid taskId)
        {
            return CreateTaskEmailMessageController().Get(Request, taskId);
        }

        [Route("emailmessage/attachments")]
        public HttpResponseMessage GetAttachments()
        {
            // The attachment list comes from a static method and uses the helper's wrapper without
            // a session, unlike the other endpoints here.
            return _helper.WithErrorHandling<List<string>>(Request, "Item could not be found", Repo.Model.SmtpDestination.GetAttachments);
        }

        [Route("emailmessage/{taskid}")]
        [HttpPut]
        public HttpResponseMessage UpdateEmailMessage(HttpRequestMessage request, TaskEmailMessage t)
        {
            return _helper.WithSessionAndErrorHandling<TaskEmailMessage, Repo.Model.PublishReportTask>(request, "Id not found", () =>
            {
                // Same pattern as destinations: the email view model maps onto a task entity,
                // which the service updates and which is then returned to the helper.
                Repo.Model.PublishReportTask taskEntity = _mapper.Map<Repo.Model.PublishReportTask>(t);
                _taskService.UpdateEmailMessage(taskEntity);
                return taskEntity;
            });
        }

        #endregion
    }
}
