/*
 * Tracks the current user and a request Guid for the session, and logs users in by JWT header,
 * SAML form post with a certificate, form credentials, OpenID or Google email, or Windows. Each
 * login method returns a nullable user Guid. FormLogin also returns a nullable delay in seconds
 * through an out parameter.
 */
using Garvovex.JaldaRex.Repo.Model;
using System;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface IAuthenticationService
    {
        #region Session Methods

        User GetCurrentUser();
        bool SetCurrentUser(User user);
        bool SetCurrentUserRequestGuid(Guid guid);

        #endregion
        #region Login Methods

        Guid? JwtLogin(AuthenticationHeaderValue authHeader);
        Guid? SamlLogin(FormDataCollection responseData, X509Certificate2 certificate, SamlConfiguration config);
        Guid? FormLogin(string username, string password, out double? delaySec);
        Guid? OpenIdLogin(string email);
        Guid? WindowsLogin();
        Guid GetCurrentUserId();
        Guid? GoogleLogin(string email);
        #endregion


        Guid? GetCurrentUserRequestGuid();
    }
}
