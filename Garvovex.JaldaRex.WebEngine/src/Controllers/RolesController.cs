/*
 * Exposes role administration over HTTP, routed under npe/roles, and requires an authenticated
 * caller. Almost every action is delegated to generic paged, CRUD and subset controllers built
 * from injected factories. Listing, filtering and subset queries use the lighter BareRole view,
 * while single reads, creates, updates, enabling and deletes use SecurityRole. Cloning calls the
 * role service directly through HttpHelper, and the action catalogue comes from a separate
 * controller bound to the action service.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.WebEngine.Controllers.API;
using Garvovex.JaldaRex.WebEngine.Model;

namespace Garvovex.JaldaRex.WebEngine.Controllers
{
    [RoutePrefix("npe/roles")]
    [Authorize]
    public class RolesController : ApiController
    {
        private readonly PagedController<Model.Action, Repo.Model.Action> _actionController;
        private readonly CrudPagedController<BareRole, Repo.Model.Role> _pagedBaredController;
        private readonly ICrudPagedController<SecurityRole, Repo.Model.Role> _pagedController;
        private readonly IRoleService _service;
        private readonly SubsetController<BareRole, Repo.Model.Role> _subsetController;
        private readonly HttpHelper _httpHelper;
        private readonly NPLog _log;

        public RolesController(
            NPLog logger,
            IRoleService service,
            IActionService actionService,
            CrudPagedController<SecurityRole, Repo.Model.Role>.Factory pagedControllerFactory,
            CrudPagedController<BareRole, Repo.Model.Role>.Factory pagedBaredControllerFactory,
            SubsetController<BareRole, Repo.Model.Role>.Factory subsetControllerFactory,
            PagedController<Model.Action, Repo.Model.Action>.Factory actionControllerFactory,
            HttpHelper httpHelper)
        {
            // Three helpers share the role service; only the action helper is built on the action
            // service.
            _pagedController = pagedControllerFactory(service);
            _pagedBaredController = pagedBaredControllerFactory(service);
            _subsetController = subsetControllerFactory(service);
            _actionController = actionControllerFactory(actionService);
            _log = logger;
            _httpHelper = httpHelper;
            _service = service;
        }

        [Route("")]
        [HttpGet]
        public HttpResponseMessage GetPage(int page, int count, string orderBy)
        {
            return _pagedBaredController.Get(Request, page, count, orderBy);
        }

        [Route("actions")]
        [HttpGet]
        public HttpResponseMessage GetActions()
        {
            // The client gives no paging here: one fixed call asks for page 1 with size 1000,
            // sorted by SortIndex.
            return _actionController.Get(Request, 1, 1000, "SortIndex");
        }

        [HttpGet]
        [Route("{id}")]
        public HttpResponseMessage GetSingle(Guid id)
        {
            // This is a debug trace only; the lookup itself is the paged controller's Get by id.
            _log.DebugFormat("The controller method {0} has been called", nameof(GetSingle));
            return _pagedController.Get(Request, id);
        }

        [HttpPost]
        [Route("filter")]
        public HttpResponseMessage Filter(FilterRequest filterRequest)
        {
            // ToArray throws when Filters is null, so the body must carry a Filters list, even an
            // empty one.
            return _pagedBaredController.Get(Request, filterRequest.Page, filterRequest.Count, filterRequest.OrderBy,
                filterRequest.Filters.ToArray());
        }

        [HttpPost]
        [Route("notIds")]
        public HttpResponseMessage NotIds(FilterRequest filterRequest)
        {
            // Passes the request's Ids with the same paging and filter fields to the subset
            // controller; Filters must be non-null here as well.
            return _subsetController.NotIds(Request, filterRequest.Ids, filterRequest.Page, filterRequest.Count,
                filterRequest.OrderBy, filterRequest.Filters.ToArray());
        }

        [HttpPost]
        [Route("")]
        public HttpResponseMessage Post(SecurityRole t)
        {
            return _pagedController.Post(Request, t);
        }

        [HttpPut]
        [Route("{id}")]
        public HttpResponseMessage Put(Guid id, SecurityRole viewModel)
        {
            return _pagedController.Put(Request, id, viewModel);
        }

        [Route("{id}/enable")]
        [HttpPut]
        public HttpResponseMessage Enable(Guid id, SecurityRole viewModel)
        {
            // The lambda copies only Enabled from the posted view onto the stored role, so no
            // other field in the body is applied.
            return _pagedController.ChangeAction(Request, id, viewModel, (tv, td) => { td.Enabled = tv.Enabled; });
        }

        [HttpPut]
        [Route("{id}/clone")]
        public HttpResponseMessage CreateRoleClone(Guid id, SecurityRole viewModel)
        {
            _log.DebugFormat("The controller method {0} has been called", nameof(CreateRoleClone));

            // The generic controllers are bypassed here: the role service builds the clone from
            // the route id, and the helper gets SecurityRole and Role as its type pair.
            return _httpHelper.WithSessionAndErrorHandling<SecurityRole, Repo.Model.Role>(Request,
                "Item could not be cloned",
                delegate { return _service.CreateRoleClone(id, true); });
        }

        [Route("{id}")]
        [HttpDelete]
        public HttpResponseMessage Delete(Guid id)
        {
            return _pagedController.Delete(Request, id);
        }
    }
}
