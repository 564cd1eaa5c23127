/*
 * Wraps one prebuilt CORS policy and hands it back for every request as an already-completed task.
 * The request and the cancellation token play no part in the result.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Cors;
using System.Web.Http.Cors;

namespace Garvovex.JaldaRex.WebEngine.Security
{
    public class CorsPolicyProvider : ICorsPolicyProvider
    {
        private readonly CorsPolicy _policy;

        public CorsPolicyProvider(CorsPolicy policy)
        {
            _policy = policy;
        }

        public Task<CorsPolicy> GetCorsPolicyAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            return Task.FromResult(_policy);
        }
    }
}
