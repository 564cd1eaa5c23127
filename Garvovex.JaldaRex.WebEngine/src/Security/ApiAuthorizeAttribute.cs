/*
 * A Web API authorization attribute that answers failed authorization with 403 Forbidden and an
 * ApiErrorBody carrying a code and message, replacing the base class's 401 response.
 */
namespace Garvovex.JaldaRex.WebEngine.Security
{
	using System.Web.Http;
	using System.Web.Http.Controllers;
	using System.Net;
	using System.Net.Http;

	public class ApiAuthorizeAttribute : AuthorizeAttribute
	{
		protected override void HandleUnauthorizedRequest(HttpActionContext actionContext)
        {
			actionContext.Response = actionContext.Request.CreateResponse(HttpStatusCode.Forbidden, new ApiErrorBody(403, "User has no rights to access the resource"));
		}
	}

	public class ApiErrorBody
	{
		public int Code;
		public string Message;
		
		public ApiErrorBody(int code, string message) {
			Code = code;
			Message = message;
		}
	}
}
