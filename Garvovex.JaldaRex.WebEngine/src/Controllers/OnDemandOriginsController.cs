/*
 * Exposes on-demand origins under npe/ondemand/origins as CRUD plus paged listing, all handed to
 * one generic paged controller built from the on-demand origin service. Besides the plain page
 * query, a filter route takes paging, ordering and a list of filters from a posted body.
 */
using System;
using System.Net.Http;
using System.Web.Http;
using Garvovex.JaldaRex.Repo;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.WebEngine.Model;

namespace Garvovex.JaldaRex.WebEngine.Controllers
{
    [Authorize]
    [RoutePrefix("npe/ondemand/origins")]
    public class OnDemandOriginsController : ApiController
    {
        private readonly ICrudPagedController<OnDemandOrigin, Repo.Model.OnDemandOrigin> _pagedController;

        public OnDemandOriginsController(IOnDemandOriginService service, CrudPagedController<OnDemandOrigin, Repo.Model.OnDemandOrigin>.Factory pagedControllerFactory)
            
        {
            // One paged controller serves every route here, so list, filter and write calls all
            // reach the same service.
            _pagedController = pagedControllerFactory.Invoke(service);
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

        /// <summary>
        /// Filtering uses POST so the criteria travel in the body.
        /// </summary>
        [Route("filter")]
        [HttpPost]
        public HttpResponseMessage Filter(FilterRequest filterRequest)
        {
            // Filters must be present in the body, since ToArray is called on it directly and a
            // null list throws before the query runs.
            return _pagedController.Get(Request, filterRequest.Page, filterRequest.Count, filterRequest.OrderBy,
                filterRequest.Filters.ToArray());
        }

        [Route("")]
        [HttpPost]
        public HttpResponseMessage Post(OnDemandOrigin t)
        {
            return _pagedController.Post(Request, t);
        }

        [Route("{id}")]
        [HttpPut]
        public HttpResponseMessage Put(Guid id, OnDemandOrigin viewModel)
        {
            return _pagedController.Put(Request, id, viewModel);
        }

        [Route("{id}")]
        [HttpDelete]
        public HttpResponseMessage Delete(Guid id)
        {
            return _pagedController.Delete(Request, id);
        }
    }
}
