/*
 * Exposes the authorization service's permission lookup to authenticated callers, wrapping the
 * call in the helper's session and error handling without result remapping.
 */
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.WebEngine.Model;
using System;
using System.Net.Http;
using System.Web.Http;

namespace Garvovex.JaldaRex.WebEngine.Controllers
{
    [Authorize]
    [RoutePrefix("npe/authorization")]
    public class AuthorizationController : ApiController
    {
        private readonly IAuthorizationService _authorizationService;
        private readonly HttpHelper _helper;

        public AuthorizationController(NPLog logger, 
            IAuthorizationService authorizationService,
            HttpHelper helper
            )
        {
            _authorizationService = authorizationService;
            _helper = helper;
        }

        [Route("permissions/")]
        [HttpGet]
        public HttpResponseMessage GetPermission() => GetPermission(null);
        
        [HttpGet]
        [Route("permissions/{appId}")]
        public HttpResponseMessage GetPermission(Guid? appId)
        {
            // The service result is returned as is; "Permission not found" is the message the
            // helper gets for the not-found case.
            return _helper.WithSessionErrorHandlingNoRemapping(
                Request, 
                "Permission not found",
                () =>
                {
                    return _authorizationService.GetAllPermissionsForApp(appId);
                });
        }
    }
}
