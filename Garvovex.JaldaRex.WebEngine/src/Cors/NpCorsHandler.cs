/*
 * Works as a DelegatingHandler in the Web API message pipeline. A request without an Origin header
 * goes straight to the next handler. For any other request, the handler asks for a policy
 * provider, reads that request's CORS policy and decides once whether the origin is allowed. A
 * preflight, meaning an OPTIONS request that carries Access-Control-Request-Method, is answered
 * here and never reaches the controllers. Any other request runs normally, and the allow headers
 * are added to its response afterwards.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.WebEngine.Security;

namespace Garvovex.JaldaRex.WebEngine.Cors
{
    /// <summary>
    /// Applies the CORS policy built from the stored on-demand origins: answers preflight requests
    /// itself and adds the allow headers to responses for allowed origins.
    /// </summary>
    public class NpCorsHandler : DelegatingHandler
    {
        private const string OriginHeader = "Origin";
        private const string RequestMethodHeader = "Access-Control-Request-Method";
        private const string RequestHeadersHeader = "Access-Control-Request-Headers";

        private readonly CorsPolicyProviderFactory _policyProviderFactory;

        public NpCorsHandler(ISessionManager sessionManager)
        {
            // The factory is built once per handler and asked for a provider on every request.
            _policyProviderFactory = new CorsPolicyProviderFactory(sessionManager);
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (!request.Headers.Contains(OriginHeader))
                return await base.SendAsync(request, cancellationToken);

            // When several Origin values are present, only the first is checked.
            var origin = request.Headers.GetValues(OriginHeader).First();
            var provider = _policyProviderFactory.GetCorsPolicyProvider(request);
            var policy = provider == null ? null : await provider.GetCorsPolicyAsync(request, cancellationToken);
            // A null provider or a null policy leaves allowed false, so such a request gets a 400
            // preflight or no CORS headers.
            var allowed = policy != null && (policy.AllowAnyOrigin || policy.Origins.Contains(origin));

            if (request.Method == HttpMethod.Options && request.Headers.Contains(RequestMethodHeader))
            {
                // A refused preflight gets a 400 with no CORS headers at all.
                if (!allowed)
                    return request.CreateResponse(HttpStatusCode.BadRequest);

                var preflight = request.CreateResponse(HttpStatusCode.OK);
                AddAllowOrigin(preflight, origin, policy.SupportsCredentials);
                var method = request.Headers.GetValues(RequestMethodHeader).First();
                // With AllowAnyMethod the requested method is echoed back. Otherwise the policy's
                // methods are sent joined by commas.
                preflight.Headers.Add("Access-Control-Allow-Methods", policy.AllowAnyMethod ? method : string.Join(",", policy.Methods));
                if (request.Headers.Contains(RequestHeadersHeader))
                    preflight.Headers.Add("Access-Control-Allow-Headers", policy.AllowAnyHeader
                        ? string.Join(",", request.Headers.GetValues(RequestHeadersHeader))
                        : string.Join(",", policy.Headers));
                if (policy.PreflightMaxAge.HasValue)
                    preflight.Headers.Add("Access-Control-Max-Age", policy.PreflightMaxAge.Value.ToString());
                return preflight;
            }

            // A non-preflight request reaches the rest of the pipeline even when its origin is not
            // allowed. Only the added headers differ.
            var response = await base.SendAsync(request, cancellationToken);
            if (allowed)
                AddAllowOrigin(response, origin, policy.SupportsCredentials);
            return response;
        }

        private static void AddAllowOrigin(HttpResponseMessage response, string origin, bool supportsCredentials)
        {
            // The request's own origin is echoed rather than "*", because browsers reject "*"
            // together with Access-Control-Allow-Credentials.
            response.Headers.Add("Access-Control-Allow-Origin", origin);
            if (supportsCredentials)
                response.Headers.Add("Access-Control-Allow-Credentials", "true");
        }
    }
}
