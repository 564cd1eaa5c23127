/*
 * Exposes recipients under npe/recipients. Plain CRUD and paging go to a generic paged controller,
 * and a notIds query goes to a subset controller, both built from the same recipient service so
 * they work on the same data.
 */
using System;
using System.Net.Http;
using System.Web.Http;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.WebEngine.Model;

namespace Garvovex.JaldaRex.WebEngine.Controllers
{
    [Authorize]
    [RoutePrefix("npe/recipients")]
    public class RecipientsController : ApiController
    {
        private readonly CrudPagedController<Recipient, Repo.Model.Recipient> _pagedController;
        private readonly IRecipientService _service;
        private readonly SubsetController<Recipient, Repo.Model.Recipient> _subsetController;

        public RecipientsController(NPLog logger, IRecipientService service, CrudPagedController<Recipient, Repo.Model.Recipient>.Factory pagedControllerFactory,
            SubsetController<Recipient, Repo.Model.Recipient>.Factory subsetControllerFactory)
        {
            _service = service;
            // Both factories receive the same service instance, so the paged and subset
            // controllers see the same recipients.
            _pagedController = pagedControllerFactory(service);
            _subsetController = subsetControllerFactory(service);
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
        [Route("")]
        public HttpResponseMessage Post(Recipient t)
        {
            return _pagedController.Post(Request, t);
        }

        [HttpPut]
        [Route("{id}")]
        public HttpResponseMessage Put(Guid id, Recipient viewModel)
        {
            return _pagedController.Put(Request, id, viewModel);
        }

        [HttpDelete]
        [Route("{id}")]
        public HttpResponseMessage Delete(Guid id)
        {
            return _pagedController.Delete(Request, id);
        }

        /// <summary>
        /// The posted Ids, paging, order and filters are passed unchanged to the subset
        /// controller's NotIds query.
        /// </summary>
        [Route("notIds")]
        [HttpPost]
        public HttpResponseMessage NotIds(FilterRequest filterRequest)
        {
            // Filters must be present in the posted body, since ToArray is called on it directly.
            return _subsetController.NotIds(Request, filterRequest.Ids, filterRequest.Page, filterRequest.Count,
                filterRequest.OrderBy, filterRequest.Filters.ToArray());
        }
    }
}
