/*
 * Exposes a set of strings for users authenticated through Windows.
 */
using System.Collections.Generic;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface IAuthenticationHelperService{
        HashSet<string> WindowsAuthenticatedUsers { get; }
    }
}
