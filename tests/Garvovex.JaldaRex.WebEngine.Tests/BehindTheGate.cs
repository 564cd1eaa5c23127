using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Routing;
using Autofac;
using Autofac.Integration.WebApi;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.WebEngine.Security;

namespace Garvovex.JaldaRex.WebEngine.Tests
{
    /// <summary>
    /// Sends requests into the running engine's own configuration (its container, routes, controllers,
    /// binding and formatters) through its authentication handler, and begins each action where the
    /// licence filter hands on: the route is matched, controller and action selected, parameters bound
    /// and the action invoked, with no filter run. The licence filter itself is left as it is.
    /// </summary>
    sealed class BehindTheGate : DelegatingHandler
    {
        public BehindTheGate(Starter starter)
        {
            var server = (HttpServer)typeof(Starter).GetField("_server", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(starter);
            var container = ((AutofacWebApiDependencyResolver)server.Configuration.DependencyResolver).Container;
            InnerHandler = new AuthenticationHandler(container.Resolve<IAuthenticationService>(), container.Resolve<IUserService>(), container.Resolve<ISessionManager>())
            {
                InnerHandler = new ActionInvoker(server.Configuration)
            };
        }

        sealed class ActionInvoker : HttpMessageHandler
        {
            readonly HttpConfiguration configuration;

            public ActionInvoker(HttpConfiguration configuration) => this.configuration = configuration;

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                var routeData = configuration.Routes.GetRouteData(request);
                if (routeData == null)
                    return Task.FromResult(new HttpResponseMessage(HttpStatusCode.NotFound));
                var requestContext = new HttpRequestContext
                {
                    Configuration = configuration, RouteData = routeData, Principal = Thread.CurrentPrincipal,
                    Url = new UrlHelper(request), VirtualPathRoot = configuration.VirtualPathRoot, IsLocal = request.RequestUri.IsLoopback,
                };
                request.SetRequestContext(requestContext);
                request.SetRouteData(routeData);
                // As in the engine's self-host, the request's dependency scope is not disposed here:
                // it would dispose the ISessionManager that the Repo module hands out by delegate.
                var descriptor = configuration.Services.GetHttpControllerSelector().SelectController(request);
                var controller = (ApiController)descriptor.CreateController(request);
                controller.ControllerContext = new HttpControllerContext(requestContext, request, descriptor, controller);
                var action = configuration.Services.GetActionSelector().SelectAction(controller.ControllerContext);
                controller.ActionContext = new HttpActionContext(controller.ControllerContext, action);
                action.ActionBinding.ExecuteBindingAsync(controller.ActionContext, cancellationToken).Wait();
                return configuration.Services.GetActionInvoker().InvokeActionAsync(controller.ActionContext, cancellationToken);
            }
        }
    }
}
