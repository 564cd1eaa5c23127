/*
 * Base CRUD controller that maps between view type TV and model type TD and forwards each
 * operation to an ICrudPagedService. Single-item methods run their service call inside
 * HttpHelper.WithSessionAndErrorHandling<TV, TD>, which receives a TD and a fallback message.
 * Delete and the bulk methods use WithSessionErrorHandlingNoRemapping and pass service results
 * through as they are. Paged reads go to an internal PagedController built over the same service.
 * Methods are virtual so API subclasses can replace them while reusing the protected fields.
 */
namespace Garvovex.JaldaRex.WebEngine.Controllers
{
    using System;
    using System.Net.Http;
    using System.Web.Http;

    using AutoMapper;

    using Common.Utils;

    using Model;

    using Garvovex.JaldaRex.WebEngine.Controllers.API;

    using Repo.Model;
    using Repo.Service;

    public class CrudPagedController<TV, TD> : ICrudPagedController<TV, TD>
    {
        protected readonly IMapper Mapper;
        protected readonly ISessionManager SessionManager;
        protected readonly ICrudPagedService<TD> _service;
        protected readonly HttpHelper _httpHelper;
        private readonly NPLog _log;
        /// <summary>
        /// Created in the constructor from the same service and helper, so paging and CRUD act on
        /// one data source.
        /// </summary>
        private readonly PagedController<TV, TD> _pagedController;

        public CrudPagedController(NPLog logger, ISessionManager sessionManager, IMapper mapper, ICrudPagedService<TD> service, HttpHelper httpHelper)
        {
            _log = logger;
            SessionManager = sessionManager;
            Mapper = mapper;
            _service = service;
            _pagedController = new PagedController<TV, TD>(logger, sessionManager, mapper, _service, httpHelper);
            _httpHelper = httpHelper;
        }

        public virtual HttpResponseMessage Get(HttpRequestMessage request, int page, int count, string orderBy, Garvovex.JaldaRex.WebEngine.Model.QueryFilter[] filters = null)
        {
            return _pagedController.Get(request, page, count, orderBy, filters);
        }

        public virtual HttpResponseMessage Get(HttpRequestMessage request, Guid id)
        {
            return _httpHelper.WithSessionAndErrorHandling<TV, TD>(request, "Id not found", () => _service.Get(id));
        }

        public virtual HttpResponseMessage Post(HttpRequestMessage request, TV t)
        {
            return _httpHelper.WithSessionAndErrorHandling<TV, TD>(request, "Item could not be created", () => _service.Create(Mapper.Map<TD>(t)));
        }

        public virtual HttpResponseMessage Put(HttpRequestMessage request, Guid id, TV t)
        {
            return _httpHelper.WithSessionAndErrorHandling<TV, TD>(request, "Item could not be updated", () =>
            {
                var d = Mapper.Map<TD>(t);
                _service.Update(d);
                // The response is built from d as mapped from the request; the value returned by
                // Update is not used.
                return d;
            });
        }

        public virtual HttpResponseMessage Delete(HttpRequestMessage request, Guid id)
        {
            return _httpHelper.WithSessionErrorHandlingNoRemapping(request, "Item could not be removed", () =>
            {
                _service.Delete(id);
                // true is returned whenever Delete completes, because its result is not examined.
                return true;
            });
        }

        public virtual HttpResponseMessage ChangeAction(HttpRequestMessage request, Guid id, TV t, Action<TD, TD> action)
        {
            return _httpHelper.WithSessionAndErrorHandling<TV, TD>(request, "Action could not be performed on item", () =>
            {
                var model = Mapper.Map<TD>(t); // don't delete - error mapping wrong object if inlined

                return _service.ChangeAction(id, model, action);
            });
        }

        public virtual HttpResponseMessage DeleteMany(HttpRequestMessage request, Guid[] ids)
        {
            // Whatever DeleteMany returns is sent back without mapping to TV.
            return _httpHelper.WithSessionErrorHandlingNoRemapping(request, "Items could not be removed",
                () => _service.DeleteMany(ids));
        }

        public virtual HttpResponseMessage ChangeActionMany(HttpRequestMessage request, Guid[] ids, Action<TD> action)
        {
            return _httpHelper.WithSessionErrorHandlingNoRemapping(request, "Action could not be performed on items",
                () => _service.ChangeActionMany(ids, action));
        }

        public delegate CrudPagedController<TV, TD> Factory(ICrudPagedService<TD> service);

        /// <summary>
        /// Exposes the CRUD service through its paging interface, which compiles because
        /// ICrudPagedService&lt;TD&gt; is an IPagedService&lt;TD&gt;.
        /// </summary>
        public IPagedService<TD> GetPagedService()
        {
            return _service;
        }
    }
}
