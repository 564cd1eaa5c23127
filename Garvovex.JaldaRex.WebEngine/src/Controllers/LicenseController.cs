/*
 * Manages the product license under npe/license: reading it, activating it offline from a license
 * file or online with a key and control number, deleting it, and updating it. Each action runs
 * through the helper's session and error-handling wrapper, which is typed with the license view
 * model and service. Each change ends by reading the license back, so the response shows its new
 * state.
 */
using System;
using System.Net.Http;
using System.Web.Http;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.WebEngine.Model;

namespace Garvovex.JaldaRex.WebEngine.Controllers
{
    [RoutePrefix("npe/license")]
    public class LicenseController : ApiController
    {
        private readonly HttpHelper _httpHelper;
        private readonly ILicenseService _service;

        public LicenseController(ILicenseService service, HttpHelper httpHelper)
        {
            _service = service;
            _httpHelper = httpHelper;
        }

        [HttpGet]
        [Route("")]
        public HttpResponseMessage Get()
        {
            return _httpHelper.WithSessionAndErrorHandling<Model.License, LicenseService>(Request, "not found",
                () => _service.Get());
        }

        [Route("")]
        [HttpPut]
        public HttpResponseMessage Put(Model.License webLicense)
        {
            return _httpHelper.WithSessionAndErrorHandling<Model.License, LicenseService>(Request, "Unable to Activate",
                () =>
                {
                    // Offline activation is chosen only when no control number is given and a
                    // license file is present; every other combination goes online.
                    if(!webLicense.ControlNumber.HasValue && webLicense.LefFile != null)
                    {
                        _service.ActivateOffline(webLicense.LefFile, webLicense.Organization, webLicense.UserName);
                    }
                    else
                    {
                        // Convert.ToInt32 of an empty nullable int gives 0, so a request with
                        // neither a control number nor a file activates online with control number
                        // 0.
                        _service.ActivateOnline(webLicense.LicenseKey, Convert.ToInt32(webLicense.ControlNumber), webLicense.Organization, webLicense.UserName);
                    }
                    return _service.Get();
                });
        }

        [Route("")]
        [HttpDelete]
        public HttpResponseMessage Delete()
        {
            return _httpHelper.WithSessionAndErrorHandling<Model.License, LicenseService>(Request, "Unable to Activate", () =>
            {
                // After deletion the license is read again, so the response reflects whatever
                // state the service reports once the license is gone.
                _service.Delete();
                return _service.Get();
            });
        }

        [HttpPut]
        [Route("update")]
        public HttpResponseMessage UpdateLicenseLef(HttpRequestMessage request)
        {
            return _httpHelper.WithSessionAndErrorHandling<Model.License, LicenseService>(Request, "Unable to Update", () =>
            {
                // The update takes nothing from the request body, and the fresh license is read
                // back afterwards.
                _service.UpdateLicense();
                return _service.Get();
            });
        }
    }
}
