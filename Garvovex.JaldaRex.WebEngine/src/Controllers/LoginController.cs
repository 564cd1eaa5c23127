/*
 * Authenticates a posted username and password and reports the outcome as an ActionResponse whose
 * Code, Result and HTTP status match. The class carries no Authorize attribute.
 */
using System;
using System.Data;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.WebEngine.Model;

namespace Garvovex.JaldaRex.WebEngine.Controllers
{
	[RoutePrefix("login")]
	public class LoginController : ApiController
	{
		private readonly IAuthenticationService _authenticationService;
		private readonly NPLog _log;
		private readonly ISessionManager _sessionManager;

		public LoginController(NPLog logger, IAuthenticationService authenticationService, ISessionManager sessionManager)
		{
			_log = logger;
			_authenticationService = authenticationService;
			_sessionManager = sessionManager;
		}

		[Route(""), HttpPost]
		public HttpResponseMessage Login(User user)
		{
			_log.DebugFormat("Login called for user {0}", user.Username);
			var ar = new ActionResponse<Guid?>();
			Guid? userId = null;
			try
			{
				double? delaySec = null;
				// FormLogin runs inside a session at ReadCommitted isolation and returns the user
				// id when the login succeeds. It may also set delaySec, which is checked first and
				// takes priority over that result.
				userId = _sessionManager.WithSession<Guid?>(() => _authenticationService.FormLogin(user.Username, user.Password, out delaySec), IsolationLevel.ReadCommitted);
				if(delaySec != null)
				{
					// When throttled, the delay in seconds is returned as Result with status 429,
					// before any user id or header is set.
					var delayAr = new ActionResponse<double?>() { Code = 429010, Message = "Too Many Requests", Result = delaySec };
					return Request.CreateResponse((HttpStatusCode)429, delayAr);
				}
				ar.Code = userId != null ? 0 : 1;
			}
			catch(Exception e)
			{
				ar.Code = 1;
				ar.Message = e.Message;
			}
			ar.Result = userId;
			var response = Request.CreateResponse(HttpStatusCode.Created, ar);

			// Code 0, meaning a non-null id was returned, gives 200. Code 1, from a null id or a
			// thrown exception, gives 401.
			if(ar.Code == 0) response.StatusCode = HttpStatusCode.OK;
			else response.StatusCode = HttpStatusCode.Unauthorized;

			// The id is sent in Guid N format, which is 32 hex digits with no hyphens.
			if(userId != null) response.Headers.Add("X-USERID", userId.Value.ToString("N"));
			return response;
		}
	}
}
