/*
 * Returns feature toggles as a dictionary through HttpHelper's unmapped session wrapper. Its one
 * key, customTemplates, holds the template service's allowed report types. No Authorize attribute
 * is applied.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using Garvovex.JaldaRex.Repo.Service;

namespace Garvovex.JaldaRex.WebEngine.Controllers
{
    [RoutePrefix("npe/toggles")]
    public class TogglesController : ApiController
    {
        private readonly HttpHelper _http;
        private readonly ITemplateFileService _templateFileService;

        public TogglesController(HttpHelper http, ITemplateFileService templateFileService)
        {
            _http = http;
            _templateFileService = templateFileService;
        }

        [HttpGet]
        [Route("")]
        public HttpResponseMessage GetFeatureToggles()
        {
            return _http.WithSessionErrorHandlingNoRemapping(Request, "not found", delegate
            {
                // Values are typed as object so each toggle can carry its own shape;
                // customTemplates passes AllowedReportTypes as it is.
                Dictionary<string, object> toggles = new Dictionary<string, object>
                {
                    {"customTemplates", _templateFileService.AllowedReportTypes }
                };
                return toggles;
            });
        }
    }
}
