/*
 * Serves SAML configurations over HTTP: list, filter, read, create, update and delete all pass
 * straight to a CRUD paged controller built from the SAML service, and one extra endpoint returns
 * a configuration's metadata as an XML file.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using AutoMapper;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.SAML;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.WebEngine.Model;
using Garvovex.JaldaRex.WebEngine.Model.API;

namespace Garvovex.JaldaRex.WebEngine.Controllers
{
    [RoutePrefix("npe/saml/configurations")]
    [Authorize]
    public class SamlConfigurationsController : ApiController
    {
        private readonly HttpHelper _http;
        private readonly ICrudPagedController<SamlConfiguration, Repo.Model.SamlConfiguration> _pagedController;
        private readonly ISamlConfigurationService _service;

        public SamlConfigurationsController(
            ISamlConfigurationService service,
            HttpHelper http,
            CrudPagedController<SamlConfiguration, Repo.Model.SamlConfiguration>.Factory pagedControllerFactory)
        {
            _service = service;
            _http = http;
            // The factory binds the generic CRUD controller to this service, so every paged and
            // CRUD call uses it.
            _pagedController = pagedControllerFactory(service);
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

        [Route("filter")]
        [HttpPost]
        public HttpResponseMessage Filter(FilterRequest filterRequest)
        {
            // The request body supplies page, count, order and filters; the filter list is turned
            // into an array for the paged Get.
            return _pagedController.Get(Request, filterRequest.Page, filterRequest.Count, filterRequest.OrderBy, filterRequest.Filters.ToArray());
        }

        [Route("")]
        [HttpPost]
        public HttpResponseMessage Post(SamlConfiguration t)
        {
            return _pagedController.Post(Request, t);
        }

        [HttpPut]
        [Route("{id}")]
        public HttpResponseMessage Put(Guid id, SamlConfiguration viewModel)
        {
            return _pagedController.Put(Request, id, viewModel);
        }

        [HttpDelete]
        [Route("{id}")]
        public HttpResponseMessage Delete(Guid id)
        {
            return _pagedController.Delete(Request, id);
        }

        [HttpGet]
        [Route("{id}/metadata")]
        public HttpActionResultWithErrorHandling<bool> GetMetadataFile(Guid id)
        {
            // Runs inside a session from the HTTP helper's session manager, wrapped in an action
            // result that handles errors.
            return new HttpActionResultWithErrorHandling<bool>(Request, () => _http.SessionManager.WithSession(() =>
            {
                MemoryStream stream = new MemoryStream();
                Repo.Model.SamlConfiguration configuration = _service.Get(id);
                // The download name is the configuration's EntityId followed by "_metadata.xml".
                string fileName = configuration.EntityId + "_metadata.xml";
                var xmlDoc = SamlSupport.GenerateMetadataFromConfig(configuration);
                xmlDoc.Save(stream);
                stream.Flush();
                // The stream is rewound after saving; otherwise the file result would read from
                // the end and send nothing.
                stream.Position = 0;
                return new FileResult(stream, fileName);
            }));
        }
    }
}
