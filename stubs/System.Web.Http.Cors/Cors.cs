// Stands in for System.Web.Cors.CorsPolicy (Microsoft.AspNet.Cors) and the policy provider
// interfaces of System.Web.Http.Cors (Microsoft.AspNet.WebApi.Cors).
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace System.Web.Cors
{
    /// <summary>Which origins, methods and headers a cross-origin request may use.</summary>
    public class CorsPolicy
    {
        public bool AllowAnyHeader { get; set; }
        public bool AllowAnyMethod { get; set; }
        public bool AllowAnyOrigin { get; set; }
        public IList<string> Headers { get; } = new List<string>();
        public IList<string> Methods { get; } = new List<string>();
        public IList<string> Origins { get; } = new List<string>();
        public long? PreflightMaxAge { get; set; }
        public bool SupportsCredentials { get; set; }
    }
}

namespace System.Web.Http.Cors
{
    using System.Web.Cors;

    public interface ICorsPolicyProvider
    {
        Task<CorsPolicy> GetCorsPolicyAsync(HttpRequestMessage request, CancellationToken cancellationToken);
    }

    public interface ICorsPolicyProviderFactory
    {
        ICorsPolicyProvider GetCorsPolicyProvider(HttpRequestMessage request);
    }
}
