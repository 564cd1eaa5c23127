using System;
using System.Net.Http;
using AutoMapper;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.WebEngine.Model;

namespace Garvovex.JaldaRex.WebEngine.Controllers
{
    /// <summary>
    /// Generic CRUD controller used to handle children nodes of resources
    /// </summary>
    public class CrudChildController<TParentView, TChildView, TParentModel, TChildModel> : ICrudChildController<TParentView, TChildView, TParentModel, TChildModel>
    {
        /// <summary>
        /// Stored but never used by the methods shown.
        /// </summary>
        private readonly NPLog _log;

        /// <summary>
        /// Mapping engine
        /// </summary>
        protected readonly IMapper Mapper;

        /// <summary>
        /// Session manager
        /// </summary>
        protected readonly ISessionManager SessionManager;

        /// <summary>
        /// Service layer
        /// </summary>
        protected readonly ICrudChildService<TParentModel, TChildModel> _service;

        /// <summary>
        /// Action controller factory
        /// </summary>
        protected readonly PagedController<TChildView, TChildModel>.ActionFactory _actionFactory;

        /// <summary>
        /// Wraps Put in a session with error handling.
        /// </summary>
        protected readonly HttpHelper _httpHelper;

        /// <summary>
        /// Parametrized constructor
        /// </summary>
        public CrudChildController(NPLog logger, ISessionManager sessionManager, IMapper mapper,
            ICrudChildService<TParentModel, TChildModel> service, HttpHelper httpHelper, PagedController<TChildView, TChildModel>.ActionFactory actionFactory)
        {
            // All dependencies come in through the constructor, so callers create instances
            // through the Factory delegate with the child service bound.
            _log = logger;
            SessionManager = sessionManager;
            Mapper = mapper;
            _service = service;
            _httpHelper = httpHelper;
            _actionFactory = actionFactory;
        }

        /// <summary>
        /// Gets a collection of entities using pagination
        /// </summary>
        /// <remarks>
        /// Urls
        /// https://[host]/api/v1/resource-name/parentId/children-resource-name?page={no}&amp;count={no}
        /// https://[host]/api/v1/resource-name/parentId/children-resource-name
        /// </remarks>
        /// <param name="request">Http request message</param>
        /// <param name="parentId">Parent Id</param>
        /// <param name="page">Current request page</param>
        /// <param name="count">Current request page count</param>
        /// <param name="orderBy">Order by expression</param>
        /// <param name="filters">Query Filters</param>
        /// <returns>A paginated response</returns>
        public virtual HttpResponseMessage Get(HttpRequestMessage request, Guid parentId, int page, int count,
            string orderBy, QueryFilter[] filters = null)
        {
            // The paging action is built per request, with a lambda that closes over parentId so
            // every page query stays scoped to this parent.
            return _actionFactory(
                  (myPage, pageSize, sorting, myFilters) => _service.GetDataPage(parentId, myPage, pageSize, sorting, myFilters)
              ).Get(request, page, count, orderBy, filters);
        }

        /// <summary>
        ///  Updates the all the children of the parent
        /// </summary>
        /// <remarks>
        /// Url
        /// PUT http://[host]/api/v1/parents/id/children/
        /// </remarks>
        /// <param name="request">Http request message</param>
        /// <param name="parentId">Parent Id</param>
        /// <param name="childIds">Array of child ids</param>
        /// <returns>A http response</returns>
        public virtual HttpResponseMessage Put(HttpRequestMessage request, Guid parentId, Guid[] childIds)
        {
            // Replaces the parent's whole set of children with childIds and returns the parent
            // mapped to TParentView; the message is used when the update fails.
            return _httpHelper.WithSessionAndErrorHandling<TParentView, TParentModel>(request, "Item could not be updated", () => _service.UpdateChildren(parentId, childIds));
        }

        /// <summary>
        /// Factory delegate for CrudChildController
        /// </summary>
        /// <param name="service">Child service</param>
        /// <returns>An instance of CrudChildController</returns>
        public delegate CrudChildController<TParentView, TChildView, TParentModel, TChildModel> Factory(
            ICrudChildService<TParentModel, TChildModel> service);
    }
}
