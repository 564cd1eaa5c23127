/*
 * This handler sets the request's user before passing the request down the pipeline. If an
 * Authorization header is present, JwtLogin runs, and a successful login adds the user id to the
 * response. Without that header, an X-USERID header holding exactly one GUID sets the current
 * user, and any other X-USERID value clears it.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using NHibernate;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service;
using System.Data;

namespace Garvovex.JaldaRex.WebEngine.Security
{
    public class AuthenticationHandler : DelegatingHandler
    {
        
        private readonly IAuthenticationService _authenticationService;
        private readonly IUserService _userService;
        private readonly ISessionManager _sessionManager;

        public AuthenticationHandler
            (IAuthenticationService authenticationService, IUserService userService,
            ISessionManager sessionManager)
        {
            _authenticationService = authenticationService;
            _userService = userService;
            _sessionManager = sessionManager;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            // Methods are compared case-insensitively, so "get" matches GET, while a method such
            // as HEAD skips authentication entirely.
            if (!Constants.AllowedHttpMethods.Contains(request.Method.Method, StringComparer.InvariantCultureIgnoreCase))
                return base.SendAsync(request, cancellationToken);

            if (request.Headers.Authorization != null)
            {
                // JwtLogin runs in a ReadCommitted session. A null result lets the request
                // continue below without the user id header.
                var userGuid = _sessionManager.WithSession(s => _authenticationService.JwtLogin(request.Headers.Authorization), IsolationLevel.ReadCommitted);

                if (userGuid.HasValue)
                {
                    // The header is added in a continuation after the inner handlers finish, so
                    // the client sees it. r.Result rethrows if the inner call faulted.
                    return base.SendAsync(request, cancellationToken).ContinueWith(r =>
                    {
                        var rm = r.Result;

                        // Adding response header X-USERID to indicate successful authentication (used by auth, maybe useful also by other clients).
                        rm.Headers.Add(Constants.UserIdHeader, userGuid.Value.ToString("N"));
                        return rm;
                    });
                }
            }
            else if (request.Headers.Contains(Constants.UserIdHeader))
            {
                var userGuids = request.Headers.GetValues(Constants.UserIdHeader).ToList();
                // Several X-USERID values, or a value that is not a GUID, go to the else branch
                // and clear the current user.
                if (userGuids.Count == 1 && Guid.TryParse(userGuids[0], out var guid))
                {
                    var user = _sessionManager.WithSession(s =>
                    {
                        // The user found, or null, becomes the current user, and the request id is
                        // set only when a user was found.
                        User us = _userService.FindById(guid, true);
                        _authenticationService.SetCurrentUser(us);
                        if (us != null)
                            _authenticationService.SetCurrentUserRequestGuid(new Guid(default(Guid).ToString()));

                        return us;
                    }, IsolationLevel.ReadCommitted, true);
                }
                else
                {
                    _authenticationService.SetCurrentUser(null);
                }
            }

            return base.SendAsync(request, cancellationToken);
        }


    
        public enum AuthStrategy
        {
            UserId,
            JwtEmail,
            JwtDomainName
        }
    }

 
    public class Constants
    {
        /// <summary>
        /// This header carries a user GUID. It is read from requests and written to responses in
        /// the 32-digit "N" format.
        /// </summary>
        public const string UserIdHeader = "X-USERID";
        public const long CorsPreflightMaxAge = 600; // value in seconds. 10 minutes. 10 minutes x 60 seconds.
        public static readonly string[] AllowedHttpMethods = {"OPTIONS", "GET", "POST", "PUT", "DELETE", "PATCH"};
     }
}
