/*
 * Rejects any request not made over HTTPS with a 403 before the action runs; HTTPS requests get
 * the base authorization behaviour.
 */
using System.Net;
using System.Net.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace Garvovex.JaldaRex.WebEngine.Controllers
{
    public class RequireHttpsAttribute : AuthorizationFilterAttribute
    {
        public override void OnAuthorization(HttpActionContext actionContext)
        {
            if (actionContext.Request.RequestUri.Scheme != System.Uri.UriSchemeHttps)
            {
                // Setting Response here short-circuits the pipeline, so the action never executes.
                actionContext.Response = new HttpResponseMessage(HttpStatusCode.Forbidden)
                {
                    ReasonPhrase = "HTTPS Required"
                };
            }
            else
            {
                base.OnAuthorization(actionContext);
            }
        }
    }
}
