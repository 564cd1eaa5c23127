/*
 * Runs as a Web API action filter that lets a request reach its action only in two cases: its path
 * begins with one of a fixed set of prefixes, or the license service reports a license that has
 * not expired. Any other request gets a 403 Forbidden error response, and its action never runs.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.Web.Http.Filters;
using Garvovex.JaldaRex.Repo.Service;

namespace Garvovex.JaldaRex.WebEngine.License
{
    public class LicenseHandler : IActionFilter
    {
        bool _allowMultiple;
        /// <summary>
        /// These are prefix matches, so an entry such as /npe/users/current also admits any longer
        /// path that starts with the same text.
        /// </summary>
        private readonly List<string> _excludedPaths = new List<string>
        {
            "/npe/license",
            "/npe/users/current",
            "/npe/authorization/permissions",
            //Allow normal authentication processes outside of licensing
            "/npe/login-settings",
            "/login",
            "/npe/lostpassword",
            "/npe/toggles",
        };

        private readonly ILicenseService _licenseService;

        public LicenseHandler(ILicenseService licenseService)
        {
            _licenseService = licenseService;
        }

        /// <summary>
        /// Stays false, the field's default, because nothing here assigns it.
        /// </summary>
        public bool AllowMultiple
        {
            get { return _allowMultiple; }
            private set { _allowMultiple = value; }
        }

        public Task<HttpResponseMessage> ExecuteActionFilterAsync(
            System.Web.Http.Controllers.HttpActionContext actionContext,
            CancellationToken cancellationToken, Func<Task<HttpResponseMessage>> continuation)
        {
            var request = actionContext.Request;
            // && binds tighter than ||, so this reads as excluded path OR (licensed AND not
            // expired). The license service is not consulted when a path matches.
            if (_excludedPaths.Any(path => request.RequestUri.AbsolutePath.StartsWith(path)) || _licenseService.IsLicensed && !_licenseService.IsExpired)
            {
                return continuation();
            }

            var response = request.CreateErrorResponse(
                HttpStatusCode.Forbidden,
                "This instance of Garvovex Reporting is not licensed"
            );

            return Task.FromResult(response);
        }
    }
}
