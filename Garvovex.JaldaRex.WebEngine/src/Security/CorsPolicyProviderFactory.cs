/*
 * Builds a CORS policy provider per request from the on-demand origin addresses stored in the
 * database. Each call reads every OnDemandOrigin address inside a read-committed session. It
 * returns null when none exist. Otherwise it returns a provider that allows those origins with any
 * method or header, permits credentials and sets a 600-second preflight cache.
 */
using DotNetOpenAuth.Messaging;
using FluentNHibernate.Conventions;
using NHibernate;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Web.Cors;
using System.Web.Http.Cors;

namespace Garvovex.JaldaRex.WebEngine.Security
{
    public class CorsPolicyProviderFactory : ICorsPolicyProviderFactory
    {
        private ISessionManager _sessionManager;

        public CorsPolicyProviderFactory(ISessionManager sessionManager)
        {
            _sessionManager = sessionManager;
        }

        public ICorsPolicyProvider GetCorsPolicyProvider(HttpRequestMessage request)
        {
            // The query runs on each call, so added or removed origins count from the next request
            // onward.
            var origins = _sessionManager.WithSession(s =>
                s.QueryOver<OnDemandOrigin>().List().Select(o => o.Address).ToArray(),
                IsolationLevel.ReadCommitted
            );

            if (origins.IsEmpty())
                return null;

            var corsPolicy = new CorsPolicy
            {
                AllowAnyMethod = true,
                AllowAnyHeader = true,
                SupportsCredentials = true,
                PreflightMaxAge = 600
            };

            corsPolicy.Origins.AddRange(origins);
            return new CorsPolicyProvider(corsPolicy);
        }
    }
}
