/*
 * Exposes import report tasks under npe/tasks/import-reports. The CRUD actions hand the Request to
 * a paged controller built from IImportReportTaskService, and the run action queues a task for
 * execution through the task execution service.
 */
using System;
using System.Net.Http;
using System.Web.Http;
using Garvovex.JaldaRex.Common.Scheduler;
using Garvovex.JaldaRex.Common.Task;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.WebEngine.Controllers.API;
using Garvovex.JaldaRex.WebEngine.Model;

namespace Garvovex.JaldaRex.WebEngine.Controllers
{
	[Authorize]
	[RoutePrefix("npe/tasks/import-reports")]
	public class ImportReportTasksController : ApiController
	{
		private readonly NPLog _log;
		private readonly ITaskExecutionService _taskExecutionService;
		private readonly HttpHelper _helper;
		private readonly CrudPagedController<ImportReportTask, Repo.Model.ImportReportTask> _pagedController;

		public ImportReportTasksController(NPLog logger,IImportReportTaskService service, CrudPagedController<ImportReportTask, Repo.Model.ImportReportTask>.Factory pagedControllerFactory,
			ITaskExecutionService taskExecutionService, HttpHelper helper)
		{
			_log = logger;
			_taskExecutionService = taskExecutionService;
			_helper = helper;
			_pagedController = pagedControllerFactory(service);
		}

		/// <summary>
		/// Neither Get overload has a verb attribute, so Web API infers GET from the name.
		/// </summary>
		[Route("")]
		public HttpResponseMessage Get(int page, int count, string orderBy)
		{
			return _pagedController.Get(Request, page, count, orderBy);
		}

		[Route("{id}")]
		public HttpResponseMessage Get(Guid id)
		{
			return _pagedController.Get(Request, id);
		}

		[Route("")]
		[HttpPost]
		public HttpResponseMessage Post(ImportReportTask t)
		{
			return _pagedController.Post(Request, t);
		}

		[Route("{id}")]
		[HttpPut]
		public HttpResponseMessage Put(Guid id, ImportReportTask viewModel)
		{
			return _pagedController.Put(Request, id, viewModel);
		}

		[Route("{id}")]
		[HttpDelete]
		public HttpResponseMessage Delete(Guid id)
		{
			return _pagedController.Delete(Request, id);
		}

		[Route("{id}/run")]
		[HttpPost]
		public HttpResponseMessage RunNow(Guid id)
		{
			// Enqueues the task by id with default SchedulingOptions and returns the queued item's
			// Id. WithErrorHandling wraps the call and is given "No feedback from scheduler" as
			// its error message.
			return _helper.WithErrorHandling(Request, "No feedback from scheduler", () => _taskExecutionService.EnqueueTask(new TaskIdConfig { TaskId = id }, new SchedulingOptions()).Id);
		}
	}
}
