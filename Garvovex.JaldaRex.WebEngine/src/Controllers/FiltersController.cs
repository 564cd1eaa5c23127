/*
 * Exposes filters and their fields as REST endpoints under npe/filters, where each action hands
 * the current Request to a generic controller that does the work. Filter-level reads, writes,
 * enable toggles and bulk deletes go to one CRUD controller built from IFilterService, and the
 * notIds query goes to a subset controller built from the same service. Field actions are nested
 * under a filter id, and each call builds a new field controller bound to that filter, so no field
 * controller is kept between requests.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.WebEngine.Model;

namespace Garvovex.JaldaRex.WebEngine.Controllers
{
	[Authorize]
	[RoutePrefix("npe/filters")]
	public class FiltersController : ApiController
	{
		/// <summary>
		/// Built once per controller instance from the injected IFilterService, and used for every
		/// filter-level action except notIds.
		/// </summary>
		private readonly ICrudPagedController<BareFilter, Repo.Model.Filter> _bareController;
		private readonly FilterFieldService.Factory _filterFieldFactory;
		/// <summary>
		/// Kept as a factory rather than an instance because each field controller needs a service
		/// tied to one filter, which CreateFieldController creates per request.
		/// </summary>
		private readonly CrudPagedController<FilterField, Repo.Model.FilterField>.Factory _pagedFieldControllerFactory;
		private readonly SubsetController<BareFilter, Repo.Model.Filter> _subsetController;
		private readonly NPLog _log = NPLogManager.GetLogger(typeof(FiltersController));

		public FiltersController(CrudPagedController<BareFilter, Repo.Model.Filter>.Factory bareControllerFactory,
			SubsetController<BareFilter, Repo.Model.Filter>.Factory subsetControllerFactory,
			CrudPagedController<FilterField, Repo.Model.FilterField>.Factory pagedFieldControllerFactory,
			FilterFieldService.Factory filterFieldFactory,
			IFilterService service)
		{
			_filterFieldFactory = filterFieldFactory;
			_bareController = bareControllerFactory(service);
			_subsetController = subsetControllerFactory(service);
			_pagedFieldControllerFactory = pagedFieldControllerFactory;
		}

		[HttpGet, Route("")]
		public HttpResponseMessage Get(int page, int count, string orderBy)
		{
			return _bareController.Get(Request, page, count, orderBy);
		}

		/// <summary>
		/// This action has no verb attribute, so Web API infers GET from the Get name prefix.
		/// </summary>
		[Route("{id}")]
		public HttpResponseMessage Get(Guid id)
		{
			return _bareController.Get(Request, id);
		}

		[HttpPost, Route("")]
		public HttpResponseMessage Post(BareFilter t)
		{
			return _bareController.Post(Request, t);
		}

		/// <summary>
		/// Paging and filter criteria arrive in the POST body; if Filters is null, ToArray throws
		/// before the shared controller is reached.
		/// </summary>
		[HttpPost, Route("filter")]
		public HttpResponseMessage Filter(FilterRequest filterRequest)
		{
			return _bareController.Get(Request, filterRequest.Page, filterRequest.Count, filterRequest.OrderBy, filterRequest.Filters.ToArray());
		}

		[HttpPut, Route("{id}")]
		public HttpResponseMessage Put(Guid id, BareFilter viewModel)
		{
			return _bareController.Put(Request, id, viewModel);
		}

		/// <summary>
		/// Passes the request's Ids to the subset controller's NotIds, along with the same paging
		/// and criteria that Filter uses.
		/// </summary>
		[HttpPost, Route("notIds")]
		public HttpResponseMessage NotIds(FilterRequest filterRequest)
		{
			return
				_subsetController.NotIds(Request, filterRequest.Ids, filterRequest.Page, filterRequest.Count, filterRequest.OrderBy, filterRequest.Filters.ToArray());
		}

		[HttpPut, Route("{id}/enable")]
		public HttpResponseMessage Enable(Guid id, BareFilter viewModel)
		{
			// The callback sets Enabled on its second argument from its first, so of the posted
			// model only that flag is applied.
			return _bareController.ChangeAction(Request, id, viewModel, (tv, td) => td.Enabled = tv.Enabled);
		}

		[HttpPost, Route("enableMany")]
		public HttpResponseMessage EnableMany(Guid[] ids)
		{
			// The same callback runs for every id and forces Enabled to true; DisableMany does the
			// same with false.
			return _bareController.ChangeActionMany(Request, ids, t => t.Enabled = true);
		}

		[HttpPost, Route("disableMany")]
		public HttpResponseMessage DisableMany(Guid[] ids)
		{
			return _bareController.ChangeActionMany(Request, ids, t => t.Enabled = false);
		}

		[HttpDelete, Route("{id}")]
		public HttpResponseMessage Delete(Guid id)
		{
			return _bareController.Delete(Request, id);
		}

		/// <summary>
		/// Creates the field service scoped to filterId, then wraps it in a paged CRUD controller.
		/// If the service factory fails, the error is logged with its inner exception and rethrown
		/// unchanged.
		/// </summary>
		private CrudPagedController<FilterField, Repo.Model.FilterField> CreateFieldController(Guid filterId)
		{
			IFilterFieldService filterFieldService = null;
			_log.DebugFormat("Creating IFilterFieldService");
			try {
				filterFieldService = _filterFieldFactory(filterId);
			} catch (Exception e) {
				_log.Debug("Exception:" + e.Message + ", inner exception:\n" ,e.InnerException);
				throw;
			}
			_log.DebugFormat("Creating CrudPagedController<FilterField, Repo.Model.FilterField> from IFilterFieldService");
			return _pagedFieldControllerFactory(filterFieldService);
		}

		[Route("deleteMany")]		
		[HttpPost]
		public HttpResponseMessage DeleteMany(Guid[] ids)
		{
			return _bareController.DeleteMany(Request, ids);
		}

		[HttpGet, Route("{filterId}/fields")]
		public HttpResponseMessage GetFields(Guid filterId, int page, int count, string orderBy)
		{
			// Every field endpoint goes through this build step, so field operations run against
			// the filter named in the route.
			CrudPagedController<FilterField, Repo.Model.FilterField> fieldController = CreateFieldController(filterId);
			_log.DebugFormat("Launching GetFields");
			return fieldController.Get(Request, page, count, orderBy);
		}

		[Route("{filterId}/fields/{id}")]
		public HttpResponseMessage GetField(Guid filterId, Guid id)
		{
			return CreateFieldController(filterId).Get(Request, id);
		}

		[Route("{filterId}/fields")]
		[HttpPost]
		public HttpResponseMessage PostField(Guid filterId, FilterField t)
		{
			return CreateFieldController(filterId).Post(Request, t);
		}

		[HttpPut, Route("{filterId}/fields/{id}")]
		public HttpResponseMessage PutField(Guid filterId, Guid id, FilterField viewModel)
		{
			return CreateFieldController(filterId).Put(Request, id, viewModel);
		}

		[Route("{filterId}/fields/{id}")]
		[HttpDelete]
		public HttpResponseMessage DeleteField(Guid filterId, Guid id)
		{
			return CreateFieldController(filterId).Delete(Request, id);
		}

	}
}
