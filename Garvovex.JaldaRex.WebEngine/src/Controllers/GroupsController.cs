/*
 * Serves user groups under npe/groups through three generic controllers built from the same
 * IUserGroupService. Paged listing and the filter query use the bare group model, while
 * single-group get, create, update, enable and delete use the full UserGroup model; notIds goes
 * through the subset controller.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.WebEngine.Model;

namespace Garvovex.JaldaRex.WebEngine.Controllers
{
    [Authorize, RoutePrefix("npe/groups")]
	public class GroupsController : ApiController
	{
		/// <summary>
		/// Used only for paged listing and filtering, mapping entities to BareUserGroup.
		/// </summary>
		private readonly PagedController<BareUserGroup, Repo.Model.UserGroup> _bareGroupController;
		private readonly ICrudPagedController<UserGroup, Repo.Model.UserGroup> _pagedController;
		private readonly SubsetController<BareUserGroup, Repo.Model.UserGroup> _subsetController;

		public GroupsController(
			IUserGroupService service,
			PagedController<BareUserGroup, Repo.Model.UserGroup>.Factory bareControllerFactory,
			CrudPagedController<UserGroup, Repo.Model.UserGroup>.Factory pagedControllerFactory,
			SubsetController<BareUserGroup, Repo.Model.UserGroup>.Factory subsetControllerFactory)
		{
			_pagedController = pagedControllerFactory(service);
			_bareGroupController = bareControllerFactory(service);
			_subsetController = subsetControllerFactory(service);
		}

		/// <summary>
		/// Neither Get overload has a verb attribute, so Web API maps both to GET from the method
		/// name.
		/// </summary>
		[Route("")]
		public HttpResponseMessage Get(int page, int count, string orderBy)
		{
			return _bareGroupController.Get(Request, page, count, orderBy);
		}

		[Route("{id}")]
		public HttpResponseMessage Get(Guid id)
		{
			return _pagedController.Get(Request, id);
		}

		[Authorize, HttpPost, Route("filter")]
		public HttpResponseMessage Filter(FilterRequest filterRequest)
		{
			// Criteria come from the POST body, and Filters must be non-null for ToArray to
			// succeed.
			return _bareGroupController.Get(Request, filterRequest.Page, filterRequest.Count, filterRequest.OrderBy, filterRequest.Filters.ToArray());
		}

		[HttpPost, Route("")]
		public HttpResponseMessage Post(UserGroup t)
		{
			return _pagedController.Post(Request, t);
		}

		[HttpPut, Route("{id}")]
		public HttpResponseMessage Put(Guid id, UserGroup viewModel)
		{
			return _pagedController.Put(Request, id, viewModel);
		}

		[HttpPut, Route("{id}/enable")]
		public HttpResponseMessage Enable(Guid id, UserGroup viewModel)
		{
			// The callback copies only Enabled from the posted group onto its second argument.
			return _pagedController.ChangeAction(Request, id, viewModel, (tv, td) => td.Enabled = tv.Enabled);
		}

		[HttpDelete, Route("{id}")]
		public HttpResponseMessage Delete(Guid id)
		{
			return _pagedController.Delete(Request, id);
		}

		[Route("notIds")]
		[HttpPost]
		public HttpResponseMessage NotIds(FilterRequest filterRequest)
		{
			return
				_subsetController.NotIds(Request, filterRequest.Ids, filterRequest.Page, filterRequest.Count, filterRequest.OrderBy, filterRequest.Filters.ToArray());
		}
	}
}
