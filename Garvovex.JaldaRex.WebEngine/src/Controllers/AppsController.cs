/*
 * Serves authenticated CRUD, filtering and paging for apps under npe/apps by handing each request
 * to paged controllers built in the constructor from the injected app and data-connection
 * services. Updates and enable toggles first go through the paged controller. They then open a
 * read-committed session to collect the ids of the app's tasks and pass each id to the scheduler
 * client's PingTask. The connections route reuses a separate data-connection controller with a
 * fixed App.Id filter, and the notIds route goes through a subset controller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.WebEngine.Model;

namespace Garvovex.JaldaRex.WebEngine.Controllers
{
    [Authorize]
    [RoutePrefix("npe/apps")]
    public class AppsController : ApiController
    {
        /// <summary>
        /// Built from the data-connection service and used only by GetConnectionsList.
        /// </summary>
        private readonly
            CrudPagedController<WebEngine.Model.DataConnection, Repo.Model.DataConnection>
            _connectionController;

        private readonly ICrudPagedController<App, Repo.Model.App> _pagedController;

        /// <summary>
        /// Built from the same app service as _pagedController but maps apps to BareApp; used only
        /// by NotIds.
        /// </summary>
        private readonly SubsetController<BareApp, Repo.Model.App> _subsetController;
        readonly ISchedulerClient _schedulerClient;
        readonly ISessionManager _sessionManager;

        public AppsController(
            IAppService service,
            CrudPagedController<App, Repo.Model.App>.Factory pagedControllerFactory,
            CrudPagedController<WebEngine.Model.DataConnection, Repo.Model.DataConnection>.Factory connectionControllerFactory,
            IDataConnectionService connectionService,
            SubsetController<BareApp, Repo.Model.App>.Factory subsetControllerFactory,
            ISchedulerClient schedulerClient,
            ISessionManager sessionManager)
        {
            _pagedController = pagedControllerFactory(service);
            _connectionController = connectionControllerFactory(connectionService);
            _subsetController = subsetControllerFactory(service);
            _schedulerClient = schedulerClient;
            _sessionManager = sessionManager;
        }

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

        [HttpPost]
        [Route("filter")]
        public HttpResponseMessage Filter(FilterRequest filterRequest)
        {
            // Filters must not be null, since ToArray is called on it before the paged controller
            // runs.
            return _pagedController.Get(Request, 
                filterRequest.Page, 
                filterRequest.Count, 
                filterRequest.OrderBy,
                filterRequest.Filters.ToArray());
        }

        [HttpPost]
        [Route("")]
        public HttpResponseMessage Post(App t)
        {
            return _pagedController.Post(Request, t);
        }

        [HttpPut]
        [Route("{id}")]
        public HttpResponseMessage Put(Guid id, App viewModel)
        {
            // The update runs first so the later session reads the app as saved; its response is
            // what the method returns once the pings are done.
            var result = _pagedController.Put(Request, id, viewModel);
            var deps =  _sessionManager.WithSession(s =>
            {
                var app = s.Get<Repo.Model.App>(id);
                // An id with no stored app yields an empty list, so no task is pinged.
                return app != null ? app.AppTasks.Select(t => t.Id).ToList() : new List<Guid>();
            }, IsolationLevel.ReadCommitted);

            // Pinging happens after WithSession returns, outside the read session.
            deps.ForEach(_schedulerClient.PingTask);
            return result;
        }

        [HttpPut]
        [Route("{id}/enable")]
        public HttpResponseMessage Enable(Guid id, App viewModel)
        {
            // Only Enabled is copied from the posted view model onto the stored app; every other
            // field in viewModel is ignored.
            var result = _pagedController.ChangeAction(Request, id, viewModel, (tv, td) => { td.Enabled = tv.Enabled; });
            // Same task lookup and ping as Put, so the app's tasks are pinged after it is enabled
            // or disabled.
            var deps =  _sessionManager.WithSession(s =>
            {
                var app = s.Get<Repo.Model.App>(id);
                return app != null ? app.AppTasks.Select(t => t.Id).ToList() : new List<Guid>();
            }, IsolationLevel.ReadCommitted);

            deps.ForEach(_schedulerClient.PingTask);
            return result;
        }

        [HttpDelete]
        [Route("{id}")]
        public HttpResponseMessage Delete(Guid id)
        {
            return _pagedController.Delete(Request, id);
        }

        [HttpGet]
        [Route("{id}/connections")]
        public HttpResponseMessage GetConnectionsList(HttpRequestMessage request, Guid id)
        {
            var filters = new List<QueryFilter>
            {
                new QueryFilter()
                {
                    // Matches connections whose owning app has this id, compared as a Guid.
                    Field = "App.Id",
                    Value = id.ToString(),
                    Type = Repo.Model.QueryFilterFieldType.Guid
                },
            };

            // Requests page 1 with a count of 1000, ordered ascending on Name by the + prefix.
            return _connectionController.Get(Request, 1, 1000, "+Name", filters.ToArray());
        }
        
        [Route("notIds")]
        [HttpPost]
        public HttpResponseMessage NotIds(FilterRequest filterRequest)
        {
            // Ids lists apps to leave out of the result; the paging and filter fields work as in
            // Filter, and Filters must likewise not be null.
            return _subsetController.NotIds(Request,
                filterRequest.Ids,
                filterRequest.Page,
                filterRequest.Count,
                filterRequest.OrderBy,
                filterRequest.Filters.ToArray()
                );
        }
    }
}
