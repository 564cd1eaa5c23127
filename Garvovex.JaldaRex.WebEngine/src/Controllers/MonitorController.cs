/*
 * Monitors task executions under npe/monitor with a paged list of executions, a kill request and a
 * run request. Listing goes through a generic paged controller built from the execution service.
 * Kill and run go through the nested MonitorPagedController, which calls the execution service
 * inside the helper's error-handling wrappers. Both actions write a debug log entry with the id
 * once the call returns.
 */
using System;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.WebEngine.Model;
using System.Net.Http;
using System.Web.Http;
using AutoMapper;
using Garvovex.JaldaRex.Common.Scheduler;
using Garvovex.JaldaRex.Common.Task;

namespace Garvovex.JaldaRex.WebEngine.Controllers
{
    [RoutePrefix("npe/monitor")]
    [Authorize]
    public class MonitorController : ApiController
    {
        private readonly NPLog _log;
        private readonly ICrudPagedController<TaskExecution, Repo.Model.TaskExecution> _pagedController;
        private readonly MonitorPagedController _monitorPagedController;
        private DataConnectionService _connectionService;

        public MonitorController(NPLog logger, ITaskExecutionService service,
            CrudPagedController<TaskExecution, Repo.Model.TaskExecution>.Factory pagedControllerFactory, MonitorPagedController monitorPagedController)
        {
            _log = logger;
            _pagedController = pagedControllerFactory.Invoke(service as ITaskExecutionService);
            _monitorPagedController = monitorPagedController;
        }

        [Route("tasks")]
        public HttpResponseMessage Get(int page, int count, string orderBy)
        {
            return _pagedController.Get(Request, page, count, orderBy);
        }

        /// <summary>
        /// The route value is handed to Kill as an execution id, so callers must pass the id of a
        /// task execution here, and the action is reached with GET.
        /// </summary>
        [Route("kill/{taskId}")]
        [HttpGet]
        public HttpResponseMessage KillTask(Guid taskId)
        {
            var result = _monitorPagedController.Kill(Request, taskId);
            // The log entry is written after the kill call returns, whatever the result holds.
            _log.Debug("KillTask executed", new NPLoggingContext { TaskId = taskId});
            return result;
        }

        [Route("run/{taskId}")]
        [HttpGet]
        public HttpResponseMessage RunTask(Guid taskId)
        {
            // Unlike KillTask, this id is used as a task id and becomes TaskIdConfig.TaskId for
            // the queued run.
            var result = _monitorPagedController.Run(Request, taskId);
            _log.Debug("RunTask executed", new NPLoggingContext { TaskId = taskId});
            return result;
        }

        /// <summary>
        /// Extends the generic paged controller for executions with kill and run actions. It keeps
        /// its own references to the execution service and helper, which are also passed to the
        /// base constructor.
        /// </summary>
        public class MonitorPagedController : PagedController<TaskExecution, Repo.Model.TaskExecution>
        {
            private readonly ITaskExecutionService _taskExecutionService;
            private readonly HttpHelper _helper;

            public MonitorPagedController(NPLog logger, ISessionManager sessionManager, IMapper mapper, ITaskExecutionService taskExecutionService, HttpHelper helper)
                : base(logger, sessionManager, mapper, taskExecutionService, helper)
            {
                _taskExecutionService = taskExecutionService;
                _helper = helper;
            }

            public virtual HttpResponseMessage Kill(HttpRequestMessage request, Guid executionId)
            {
                return _helper.WithSessionErrorHandlingNoRemapping(request, "Task not found", () =>
                {
                    var response = _taskExecutionService.Kill(executionId);
                    // The answer is true when the kill leaves the execution Killed or Late, and
                    // false for any other status returned.
                    return response.Status == Repo.Model.TaskExecution.TaskExecutionStatus.Killed || response.Status == Repo.Model.TaskExecution.TaskExecutionStatus.Late;
                });
            }

            public virtual HttpResponseMessage Run(HttpRequestMessage request, Guid taskId)
            {
                return _helper.WithErrorHandling(request, "Task not found", () =>
                {
                    // The task is queued with default scheduling options, and the response carries
                    // the new execution's Id.
                    var response =
                        _taskExecutionService.EnqueueTask(new TaskIdConfig { TaskId = taskId }, new SchedulingOptions())
                            .Id;
                    return response;
                });
            }
        }
    }
}
