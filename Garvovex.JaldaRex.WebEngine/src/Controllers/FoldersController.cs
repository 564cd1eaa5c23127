/*
 * Exposes folder operations over HTTP under the npe/folders prefix by handing every action to one
 * of three generic helper controllers, all built from the one injected folder service.
 * Single-folder reads, creates, updates and deletes go through the helper typed with the full
 * AppFolder view model. Paged and filtered lists go through the helper typed with the lighter
 * BareFolder. The exclusion query goes through the subset helper. Each action passes the current
 * Request along so the helper can build the HTTP response itself.
 */
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.WebEngine.Model;
using System;
using System.Net.Http;
using System.Web.Http;

namespace Garvovex.JaldaRex.WebEngine.Controllers
{
    [Authorize]
    [RoutePrefix("npe/folders")]
    public class FoldersController : ApiController
    {
        private readonly ICrudPagedController<AppFolder, Repo.Model.AppFolder> _crudController;
        private readonly CrudPagedController<BareFolder, Repo.Model.AppFolder> _listController;
        private readonly SubsetController<BareFolder, Repo.Model.AppFolder> _subsetController;

        public FoldersController(
            IFolderService service,
            CrudPagedController<AppFolder, Repo.Model.AppFolder>.Factory crudControllerFactory,
            CrudPagedController<BareFolder, Repo.Model.AppFolder>.Factory listControllerFactory,
            SubsetController<BareFolder, Repo.Model.AppFolder>.Factory subsetControllerFactory
        )
        {
            // All three helpers wrap the same service instance, so list, subset and CRUD calls
            // reach one folder store.
            _listController = listControllerFactory(service);
            _subsetController = subsetControllerFactory(service);
            _crudController = crudControllerFactory(service);
        }

        [Route("")]
        public HttpResponseMessage Get(int page, int count, string orderBy)
        {
            return _listController.Get(Request, page, count, orderBy);
        }

        [Route("{id}")]
        public HttpResponseMessage Get(Guid id)
        {
            return _crudController.Get(Request, id);
        }

        [HttpPost]
        [Route("filter")]
        public HttpResponseMessage Filter(FilterRequest filterRequest)
        {
            // A POST lets the filter list travel in the body, so page, count and order come from
            // the FilterRequest instead of the query string.
            return _listController.Get(Request, filterRequest.Page, filterRequest.Count, filterRequest.OrderBy, filterRequest.Filters.ToArray());
        }

        [Route("notIds")]
        [HttpPost]
        public HttpResponseMessage NotIds(FilterRequest filterRequest)
        {
            // Ids goes to the subset helper together with the same paging, order and filter values
            // that Filter uses.
            return _subsetController.NotIds(Request, filterRequest.Ids, filterRequest.Page, filterRequest.Count, filterRequest.OrderBy, filterRequest.Filters.ToArray());
        }

        [Route("")]
        [HttpPost]
        public HttpResponseMessage Post(AppFolder t)
        {
            return _crudController.Post(Request, t);
        }

        [HttpPut]
        [Route("{id}")]
        public HttpResponseMessage Put(Guid id, AppFolder viewModel)
        {
            return _crudController.Put(Request, id, viewModel);
        }

        [Route("{id}")]
        [HttpDelete]
        public HttpResponseMessage Delete(Guid id)
        {
            return _crudController.Delete(Request, id);
        }
    }
}
