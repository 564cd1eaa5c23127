/*
 * Exchanges a designer token taken from the route for a user id, looking it up inside a
 * read-committed session. Any exception becomes failure code 1 with its message. The reply is
 * Unauthorized unless an id was found, and a found id is also sent in a header.
 */
using System;
using System.Data;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.Repo.Service.Designer;
using Garvovex.JaldaRex.WebEngine.Model;

namespace Garvovex.JaldaRex.WebEngine.Controllers
{
    [RoutePrefix("login/designer")]
    public class NpDesignerLoginController : ApiController
    {
        private readonly IDesignerTokenService _designerTokenService;
        private readonly NPLog _log;
        private readonly ISessionManager _sessionManager;

        public NpDesignerLoginController(NPLog logger, IDesignerTokenService designerTokenService, ISessionManager sessionManager)
        {
            _log = logger;
            _designerTokenService = designerTokenService;
            _sessionManager = sessionManager;
        }

        [Route("{token}")]
        [HttpPost]
        public System.Net.Http.HttpResponseMessage Login(Guid token)
        {
            _log.DebugFormat("Login called with token {0}", token);

            var result = new ActionResponse<Guid?>();
            Guid? userId = null;
            
            try
            {
                userId = _sessionManager.WithSession(() => _designerTokenService.GetUserId(token), IsolationLevel.ReadCommitted);
                // Code 0 means a user was found; a null id gives 1, the same code an exception
                // gives.
                result.Code = userId.HasValue ? 0 : 1;
            }
            catch (Exception Ex)
            {
                result.Code = 1;
                result.Message = Ex.Message;
            }

            result.Result = userId;
            // The response starts as 401 and is raised to OK only on code 0, so every failure path
            // keeps 401.
            var resultMessage = Request.CreateResponse(System.Net.HttpStatusCode.Unauthorized, result);
            
            if (result.Code == 0)
            {
                resultMessage.StatusCode = System.Net.HttpStatusCode.OK;
            }
            
            if (userId.HasValue)
            {                
                // Format "N" writes the GUID as 32 hex digits with no hyphens or braces.
                resultMessage.Headers.Add("X-USERID", userId.Value.ToString("N"));
            }

            return resultMessage;
        }
    }
}
