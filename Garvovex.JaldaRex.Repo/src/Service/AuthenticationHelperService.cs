/*
 * Holds an in-memory set of user ids marked as Windows-authenticated and exposes that same set, so
 * callers add and check entries directly.
 */
using System.Collections.Generic;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class AuthenticationHelperService : BaseService, IAuthenticationHelperService
    {
        public AuthenticationHelperService(ISessionManager sessionManager) : base(sessionManager) {}

        private readonly HashSet<string> _windowsAuthenticatedUserIds = new HashSet<string>();

        public HashSet<string> WindowsAuthenticatedUsers => _windowsAuthenticatedUserIds;

    }
}
