/*
 * Exposes api/v1/login/ntlm, by GET or POST, which logs the caller in through the authentication
 * service's WindowsLogin, run inside a session the session manager opens with ReadCommitted
 * isolation. The user id it returns, or null, decides the outcome. That id is wrapped in an
 * ActionResponse together with a status code and any exception message, and sent back as 200 or
 * 401. On success the id is also copied into an X-USERID header.
 */
using System;
using System.Data;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.WebEngine.Model;
using Garvovex.JaldaRex.WebEngine.Swagger;
using Swashbuckle.Swagger.Annotations;

namespace Garvovex.JaldaRex.WebEngine.Controllers
{
    /// <summary>
    /// The Windows login controller.
    /// </summary>
    [RoutePrefix("api/v1/login/ntlm")]
    public class WindowsLoginController : ApiController
    {
        private readonly IAuthenticationService _authenticationService;
        private readonly NPLog _log;
        private readonly ISessionManager _sessionManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowsLoginController"/> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="authenticationService">The authentication service.</param>
        /// <param name="sessionManager">The session manager.</param>
        public WindowsLoginController(NPLog logger, IAuthenticationService authenticationService,
            ISessionManager sessionManager)
        {
            _log = logger;
            _authenticationService = authenticationService;
            _sessionManager = sessionManager;
        }

        /// <summary>
        /// Authenticates the caller using NTLM.
        /// </summary>
        /// <returns>An HTTP response with the result.</returns>
        [HttpGet, HttpPost]
        [Route("")]
        [SwaggerOperation(null, Tags = new[] { "Authentication" })]
        [SwaggerResponse(HttpStatusCode.OK, "The user is authenticated.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized,
            "The user is not authenticated. The user is not in the system, is not bound to a Windows domain, " +
            "or is not authorized to use the APIs.")]
        [SwaggerDescription(
            "Call this endpoint to authenticate the user. For cross-site (CORS) requests, set " +
            "`withCredentials` to true. \n\n" +
            "Javascript clients must pass the NTLM token using XHR credentials.\n\n" +
            "Examples:\n\n" +
            "```javascript\n\n" +
            "// Plain javascript\n" +
            "// https://developer.mozilla.org/en-US/docs/Web/API/XMLHttpRequest/withCredentials\n\n" +
            "var xhr = new XMLHttpRequest();\n" +
            "xhr.open('GET', 'http://example.com:port/api/v1/login/ntlm', true);\n" +
            "xhr.withCredentials = true;\n" +
            "xhr.send(null);\n\n" +
            "// Jquery\n" +
            "// http://api.jquery.com/jquery.ajax/\n\n" +
            "$.ajax({\n" +
            "url: 'http://example.com:port/api/v1/login/ntlm',\n" +
            "xhrFields: {\n" +
            "withCredentials: true\n" +
            "}\n" +
            "});\n\n" +
            "```")]
        [SwaggerSummary("Authenticates the caller using NTLM authentication.")]
        public HttpResponseMessage Login()
        {
            // userId starts null so that a thrown exception leaves it null, which both the 401
            // branch and the missing header below rely on.
            var response = new ActionResponse<Guid?>();
            Guid? userId = null;
            try
            {
                // The login call is wrapped in a lambda so WithSession can run it within a session
                // at ReadCommitted isolation.
                userId =
                    _sessionManager.WithSession(() => _authenticationService.WindowsLogin(),
                        IsolationLevel.ReadCommitted);
                // A null id without an exception also counts as failure, so the caller gets 401
                // with no message.
                response.Code = userId.HasValue ? ActionResponseStatus.SUCCESS : ActionResponseStatus.FAILURE;
            }
            catch (Exception ex)
            {
                // Any exception is turned into a failure result with its message in the body, so
                // GenericTextExceptionHandler never sees login errors.
                response.Code = ActionResponseStatus.FAILURE;
                response.Message = ex.Message;
            }

            // Result is set after the try, so the body carries the id on success and null on every
            // failure.
            response.Result = userId;

            // CreateResponse serializes the ActionResponse as the body; the Created status given
            // here is always replaced below by 200 or 401.
            var repResponse = Request.CreateResponse(HttpStatusCode.Created, response);

            if (response.Code == ActionResponseStatus.SUCCESS)
            {
                repResponse.StatusCode = HttpStatusCode.OK;
            }
            else
            {
                repResponse.StatusCode = HttpStatusCode.Unauthorized;
            }

            if (userId.HasValue)
            {
                // Format N writes the Guid as 32 hex digits without hyphens or braces, e.g.
                // 0f8fad5b-d9cb-469f-a165-70867728950e becomes 0f8fad5bd9cb469fa16570867728950e.
                repResponse.Headers.Add("X-USERID", userId.Value.ToString("N"));
            }

            return repResponse;
        }
    }
}
