using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.WebEngine.Model;
using Garvovex.JaldaRex.WebEngine.Model.API;
using Garvovex.JaldaRex.WebEngine.Security;
using Garvovex.JaldaRex.WebEngine.Swagger;
using Swashbuckle.Swagger.Annotations;
using TaskExecution = Garvovex.JaldaRex.Repo.Model.TaskExecution;
using PublishReportTask = Garvovex.JaldaRex.Repo.Model.PublishReportTask;

namespace Garvovex.JaldaRex.WebEngine.Controllers.API
{
    /// <summary>
    /// This controller handles the tasks path as well as the API calls to get lists of task executions for tasks.
    /// </summary>
    /// <seealso cref="System.Web.Http.ApiController" />
    [ApiAuthorize]
    [RoutePrefix(TasksPath)]
    public class ApiTasksController : ApiController
    {
        private const string TasksPath = "api/v1/tasks";
        private const string LocationHeader = "Location";

        private readonly ApiCrudPagedController<ApiTask, PublishReportTask> _crudTaskController;
        private readonly ApiCrudPagedController<ApiTaskExecution, TaskExecution> _crudExecutionController;
        private readonly ApiHttpHelper _httpHelper;
        private readonly ApiCrudPagedController<ApiTaskExecution, TaskExecution>.Factory _taskExecutionControllerFactory;

        /// <summary>
        /// This is the only sort field accepted by both the task list and the run list. It may be
        /// prefixed with "+" or "-".
        /// </summary>
        private readonly List<string> _allowedOrderbyStrings = new List<string> {"created"};
        private readonly IPublishReportTaskService _publishTaskService;
        private readonly ITaskExecutionService _executionService;
        private readonly IAuthorizationService _authService;

        public ApiTasksController(IPublishReportTaskService taskService,
            ITaskExecutionService executionService, 
            IAuthorizationService authService, 
            ISessionManager sessionManager,
            ApiHttpHelper httpHelper,
            PagedController<BarePublishReportTask, PublishReportTask>.Factory pagedControllerFactory,
            ApiCrudPagedController<ApiTask, PublishReportTask>.Factory crudTaskControllerFactory,
            ApiCrudPagedController<ApiTaskExecution, TaskExecution>.Factory crudExecutionControllerFactory,
            ApiCrudPagedController<ApiTaskExecution, TaskExecution>.Factory teFactory)
        {
            _httpHelper = httpHelper;

            // Each CRUD wrapper is built once per controller instance around its service.
            _crudTaskController = crudTaskControllerFactory(taskService);
            _crudExecutionController = crudExecutionControllerFactory(executionService);
            // This factory is kept and not used at once, because run lists need a service scoped
            // to a task ID that is known only per request.
            _taskExecutionControllerFactory = teFactory;

            _authService = authService;
            _executionService = executionService;
            _publishTaskService = taskService;
        }

        /// <summary>
        /// Gets the list of tasks.
        /// </summary>
        /// <param name="offset">The number of entries to skip. Default is 0.</param>
        /// <param name="limit">The maximum number of entries to return. Default is 50.</param>
        /// <param name="sort">A field to be used to sort the tasks. Currently the only supported field value is "created". It can be prefixed by "+" and "-" to indicate, respectively, ascending and descending order.
        /// Default is -created.
        /// 
        /// Usage example: /tasks?sort=+created</param>
        /// <param name="appId">The ID of the app to filter on.</param>
        /// <param name="type">The task type to filter on. Currently, only the "publish" task type is supported, and is the default. Other task types (e.g., cache reload, import) will be available in future versions.
        /// 
        /// Usage example: /tasks?type=publish</param>
        /// <returns></returns>
        [SwaggerSummary("Gets the list of tasks.")]
        [SwaggerDescription("Returns the list of tasks. If the `app_id` parameter is specified, only tasks related to that app are returned.")]
        [SwaggerParameter("offset", "The number of entries to skip. Default is 0.", 0)]
        [SwaggerParameterType("offset", "integer", "int32")]
        [SwaggerParameter("limit", "The maximum number of entries to return. Default is 50.", 50)]
        [SwaggerParameterType("limit", "integer", "int32")]
        [SwaggerParameter("sort", "A field to be used to sort the tasks. Currently the only supported field value is \"created\". It can be prefixed by \"+\" and \"-\" to indicate, respectively, ascending and descending order.\nDefault is -created.\n\nUsage example: /tasks?sort=+created")]
        [SwaggerParameter("appId", "The ID of the app to filter on.")]
        [SwaggerParameter("type", "The task type to filter on. Currently, only the \"publish\" task type is supported, and is the default. Other task types (e.g., cache reload, import) will be available in future versions.\n\nUsage example: /tasks?type=publish")]
        [SwaggerResponse(HttpStatusCode.BadRequest, "One of the following errors has occurred:\n- There is an invalid parameter in the query string.\n- The specified ID is not a valid GUID.", typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerResponse(HttpStatusCode.OK, "Success. A paginated list of tasks is returned.", typeof(ApiHttpHelper.ApiResponse<ApiPagedResponse<ApiTask>>))]
        [HttpGet]
        [Route("")]
        [SwaggerOperation(Tags = new [] {"Tasks"})]
        public HttpResponseMessage GetList(string offset= "0", string limit = "50", string sort = "", string appId = null, string type = null)
        {
            // The type parameter is accepted and documented but not passed on, so it has no effect
            // on the result. The appId filter and the allowed sort fields are forwarded.
            return _crudTaskController.GetList(Request, offset, limit, sort, _allowedOrderbyStrings, appId);
        }


        /// <summary>
        /// Gets a specific task.
        /// </summary>
        /// <param name="id">The ID of the task.</param>
        /// <returns></returns>
        [SwaggerSummary("Gets a specific task.")]
        [SwaggerDescription("Returns the task specified by the `id` parameter.")]
        [SwaggerParameter("id", "The ID of the task.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, "One of the following errors has occurred:\n- The request syntax is malformed.\n- A task with the specified ID does not exist.", typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerResponse(HttpStatusCode.OK, "Success. The task with the specified ID is returned.", typeof(ApiHttpHelper.ApiResponse<ApiTask>))]
        [SwaggerResponse(HttpStatusCode.NotFound, "The specified task ID was not found.", typeof(ApiHttpHelper.ApiErrorResponse))]
        [HttpGet]
        [Route("{id}")]
        [SwaggerOperation(Tags = new[] { "Tasks" })]
        public HttpResponseMessage Get(string id)
        {
            return _crudTaskController.Get(Request, id);
        }

        /// <summary>
        /// Gets the task executions associated with a specific task.
        /// </summary>
        /// <param name="taskId">The ID of the task.</param>
        /// <param name="offset">The number of entries to skip. Default is 0.</param>
        /// <param name="limit">The maximum number of entries to return. Default is 50.</param>
        /// <param name="sort">A field to be used to sort the tasks executions. Currently, the only allowed field value is "created". It can be prefixed by "+" and "-" to indicate, respectively, ascending and descending order.
        /// Default is -created.
        /// 
        /// Usage example: /tasks/{taskId}/executions?sort=+created</param>
        /// <returns></returns>
        [SwaggerSummary("Gets the task executions associated with a specific task.")]
        [SwaggerDescription("Returns the task executions for the task specified by the `taskId` parameter.")]
        [SwaggerParameter("taskId", "The ID of the task.")]
        [SwaggerParameter("offset", "The number of entries to skip. Default is 0.", 0)]
        [SwaggerParameterType("offset", "integer", "int32")]
        [SwaggerParameter("limit", "The maximum number of entries to return. Default is 50.", 50)]
        [SwaggerParameterType("limit", "integer", "int32")]
        [SwaggerParameter("sort", "A field to be used to sort the tasks executions. Currently, the only allowed field value is \"created\". It can be prefixed by \"+\" and \"-\" to indicate, respectively, ascending and descending order.\nDefault is -created.\n\nUsage example: /tasks/{taskId}/executions?sort=+created")]
        [SwaggerResponse(HttpStatusCode.BadRequest, "One of the following errors has occurred:\n- There is an invalid parameter in the query string.\n- The specified ID is not a valid GUID.", typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerResponse(HttpStatusCode.NotFound, "The specified task ID was not found.", typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerResponse(HttpStatusCode.OK, "Success. The list of task executions for the specified task is returned.", typeof(ApiHttpHelper.ApiResponse<ApiPagedResponse<ApiTaskExecution>>))]
        [HttpGet]
        [Route("{taskid}/executions")]
        [SwaggerOperation(Tags = new[] { "TaskExecutions" })]
        public HttpResponseMessage GetExecutionsList(string taskId, string offset = "0", string limit = "50", string sort = "")
        {
            try
            {
                // The parsed value is discarded. The call runs only so that a malformed ID returns
                // 400 with a GUID message before any lookup is done.
                _httpHelper.ConvertToGuid(taskId);
            }
            catch (ApiException)
            {
                return Request.CreateResponse(HttpStatusCode.BadRequest, _httpHelper.GetApiErrorResponse(HttpStatusCode.BadRequest, "Given Id is not a valid GUID"));
            }

            // The task is looked up first, so an unknown task ID returns the lookup's own error
            // response (such as 404) instead of an empty list of runs. It also means the lookup's
            // authorization and error handling apply here too.
            var getTaskResult = Get(taskId);
            if(!getTaskResult.IsSuccessStatusCode) return getTaskResult; //task is not found

            // The paged controller is built per request around a service scoped to this task ID.
            // That way only this task's runs are listed, using the same "created" sort rule as the
            // task list.
            return CreatePublishTaskExecutionController(taskId).GetList(Request, offset, limit, sort, _allowedOrderbyStrings);
        }

        /// <summary>
        /// Creates a new task execution.
        /// </summary>
        /// <param name="taskId">The ID of the task to execute.</param>
        /// <param name="config">The configuration settings for the task execution.</param>
        /// <returns></returns>
        [SwaggerSummary("Creates a new task execution.")]
        [SwaggerDescription("Creates a new task execution to run the task specified by the `taskId` parameter.")]
        [SwaggerParameter("taskId", "The ID of the task to execute.")]
        [SwaggerParameter("config", "The configuration settings for the task execution.")]
        [SwaggerParameterRequired("config", false)]
        [SwaggerResponse(HttpStatusCode.NotFound, "A task with the specified ID does not exist.", typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "One of the following errors has occurred:\n- The request syntax is malformed.\n- The specified ID is not a valid GUID.", typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerResponse(HttpStatusCode.Forbidden, "The user is not authorized to create the task execution.", typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerResponse(HttpStatusCode.Accepted, "Accepted. The task execution has been queued.", typeof(ApiHttpHelper.ApiResponse<ApiTaskExecution>))]
        [SwaggerResponseHeader(HttpStatusCode.Accepted, LocationHeader, "The API path to get the task execution.")]
        [HttpPost]
        [Route("{taskid}/executions")]
        [SwaggerOperation(Tags = new[] { "TaskExecutions" })]
        [SwaggerResponseRemoveDefaults]
        public HttpResponseMessage PostExecution(string taskId, ApiTaskExecutionConfig config)
        {
            // This is assigned from inside the lambda, so it has to be declared before the helper
            // call and read after it.
            Guid execId = Guid.Empty;

            var result = _httpHelper.WithSessionAndErrorHandling<ApiTaskExecution, TaskExecution>(Request, "", () =>
                {
                    var controller = _executionService.GetPublishTaskExecutionService(_authService, _publishTaskService, _executionService, taskId);
                    // A supplied priority is clamped into 0..1000, e.g. 1500 becomes 1000 and -5
                    // becomes 0. A missing config or missing priority passes null, so the run
                    // falls back to the task's own default priority.
                    var priority = config?.Priority != null ? (config.Priority > 1000 ? 1000 : (config.Priority < 0 ? 0 : config.Priority)) : null; //cap the priority between 0 and 1000, use priority override, use task's default (null) if not given
                    var task = controller.Run(priority);
                    execId = task.Id;
                    return task;
                });

            // The helper reports success as 200 OK. It is turned into 202 Accepted with a Location
            // header because the run is only queued here. Any error status passes through
            // unchanged and gets no header.
            if (result.StatusCode == HttpStatusCode.OK)
            {
                // execId is set inside the delegate, so it holds the new run's ID only after a
                // successful call. On the success path it is never left at Guid.Empty.
                result.Headers.Add(LocationHeader, GetTaskExecutionLocationPath(taskId, execId.ToString()));
                result.StatusCode = HttpStatusCode.Accepted;
            }

            return result;
        }


        /// <summary>
        /// Gets a specific task execution.
        /// </summary>
        /// <param name="taskId">The ID of the task.</param>
        /// <param name="id">The ID of the task execution.</param>
        /// <returns></returns>
        [SwaggerSummary("Gets a specific task execution.")]
        [SwaggerDescription("Returns the task execution of for the task specified by the `taskId` and `id` parameters.")]
        [SwaggerParameter("taskId", "The ID of the task.")]
        [SwaggerParameter("id", "The ID of the task execution.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, "One of the following errors has occurred:\n- The request syntax is malformed.\n- The specified ID is not a valid GUID.", typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerResponse(HttpStatusCode.NotFound, "One of the following errors has occurred:\n- A task execution with the specified ID does not exist.\n- A task with the specified ID does not exist.", typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerResponse(HttpStatusCode.OK, "Success. The specified task execution is returned.", typeof(ApiHttpHelper.ApiResponse<ApiTaskExecution>))]
        [HttpGet]
        [Route("{taskid}/executions/{id}")]
        [SwaggerOperation(Tags = new[] { "TaskExecutions" })]
        public HttpResponseMessage GetExecution(string taskId, string id)
        {
            Guid execId;
            try
            {
                // Both IDs are parsed before the task lookup. A malformed ID in either position
                // returns 400 rather than 404.
                execId = _httpHelper.ConvertToGuid(id);
                var taskIdGuid = _httpHelper.ConvertToGuid(taskId);
                // Any non-success result from the task lookup is reported as 404 "Task not found",
                // whatever status the lookup itself returned.
                if (!_crudTaskController.Get(Request, taskIdGuid).IsSuccessStatusCode)
                {
                    return Request.CreateResponse(HttpStatusCode.NotFound, _httpHelper.GetApiErrorResponse(HttpStatusCode.NotFound, "Task not found"));
                }
            }
            catch (ApiException)
            {
                return Request.CreateResponse(HttpStatusCode.BadRequest, _httpHelper.GetApiErrorResponse(HttpStatusCode.BadRequest, "Given Id is not a valid GUID"));
            }

            // The run is fetched by its own ID through the shared execution controller.
            return _crudExecutionController.Get(Request, execId);
        }

        /// <summary>
        /// Aborts the specified task execution by setting the status to "aborted".
        /// </summary>
        /// <param name="taskId">The ID of the task.</param>
        /// <param name="id">The ID of the execution of the task.</param>
        /// <param name="status">The status patch.</param>
        /// <returns></returns>
        [SwaggerSummary("Aborts the specified task execution by setting the status to \"aborted\".")]
        [SwaggerDescription("Stops the task specified by the `taskId` and `id` parameters.")]
        [SwaggerParameter("taskId", "The ID of the task.")]
        [SwaggerParameter("id", "The ID of the execution of the task.")]
        [SwaggerParameter("status", "The status patch.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, "The specified ID is not a valid GUID or the patch body is malformed. Currently, only patching the status to \"aborted\" is supported.", typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerResponse(HttpStatusCode.Forbidden, "The user is not authorized to abort the specified task.", typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerResponse(HttpStatusCode.NotFound, "One of the following errors has occurred:\n- A task execution with the specified ID does not exist.\n- A task with the specified ID does not exist.", typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerResponse(HttpStatusCode.OK, "Success. The specified task execution object is returned.", typeof(ApiHttpHelper.ApiResponse<ApiTaskExecution>))]
        [HttpPatch]
        [Route("{taskid}/executions/{id}")]
        [SwaggerOperation(Tags = new[] { "TaskExecutions" })]
        public HttpResponseMessage KillExecution(string taskId, string id, ApiTaskExecutionStatusPatch status)
        {
            return _httpHelper.WithSessionAndErrorHandling<ApiTaskExecution, TaskExecution>(Request, "", () =>
            {
                // Only a body whose status is "aborted" (in any letter case) is accepted. A null
                // body, a missing status, or any other value is rejected with 400. The check runs
                // inside the helper, so the ApiException becomes the error response.
                if(status == null || status.Status == null || status.Status.ToLowerInvariant() != "aborted") throw new ApiException(HttpStatusCode.BadRequest, "Request is malformed, only patch to status: \"aborted\" is allowed.");
    
                // The service is scoped to taskId. The run ID is passed on to Kill as a raw
                // string, and its parsing and existence checks happen there.
                var controller = _executionService.GetPublishTaskExecutionService(_authService, _publishTaskService, _executionService, taskId);
                return controller.Kill(id);
            });
        }

        private string GetTaskExecutionLocationPath(string taskId, string execId)
        {
            // This gives a relative path with no leading slash, e.g.
            // "api/v1/tasks/{taskId}/executions/{execId}". It repeats the route prefix text, so it
            // must be kept in step with TasksPath and the route templates.
            return "api/v1/tasks/" + taskId + "/executions/" + execId;
        }

        /// <summary>
        /// Creates a controller for executions of publish tasks.
        /// </summary>
        /// <param name="taskId">The ID of the task</param>
        private ApiCrudPagedController<ApiTaskExecution, TaskExecution> CreatePublishTaskExecutionController(string taskId)
        {
            // A new task-scoped service is created on each call, so nothing is shared between
            // requests.
            IPublishTaskExecutionService publishTaskExecutionService = _executionService.GetPublishTaskExecutionService(_authService, _publishTaskService, _executionService, taskId);
            return _taskExecutionControllerFactory(publishTaskExecutionService);

        }

    }
}
