/*
 * A Web API action filter that blocks an action unless the app-settings key given to its
 * constructor exists. When the key is missing, the request is answered with 405 Method Not
 * Allowed.
 */
namespace Garvovex.JaldaRex.WebEngine.Controllers
{
	using System.Collections.Specialized;
    using System.Configuration;
    using System.Net;
    using System.Net.Http;
    using System.Web.Http.Controllers;
    using System.Web.Http.Filters;

    public class ToggleFilterAttribute : ActionFilterAttribute
    {
        private readonly string _toggleKey;
        private readonly NameValueCollection _configValues = ConfigurationManager.AppSettings;

        public ToggleFilterAttribute(string toggleKey)
        {
            _toggleKey = toggleKey;
        }

        public bool IsFeatureToggledOff
        {
            // Only a null from Get counts as off, so any stored value switches the feature on.
            get { return _configValues.Get(_toggleKey) == null; }
        }

        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            if (IsFeatureToggledOff)
            {
                // Setting Response stops the pipeline here, so the action method is not invoked.
                actionContext.Response = actionContext.Request
                    .CreateErrorResponse(HttpStatusCode.MethodNotAllowed, $"The requested resource does not support http method '{actionContext.Request.Method}'.");
            }

            base.OnActionExecuting(actionContext);
        }
    }
}
