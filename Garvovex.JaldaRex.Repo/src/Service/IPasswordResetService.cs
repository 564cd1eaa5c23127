/*
 * Covers password resets: creating a request from an email, finding it by token, sending a reset
 * link built from a portal's base URL, resetting the password, sending a confirmation, and
 * removing expired requests or a given user's request.
 */
using System.Threading.Tasks;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface IPasswordResetService
    {
        PasswordResetRequest Get(string token);
        PasswordResetRequest CreateRequest(string email);
        PasswordResetRequest DeleteRequest(User user);
        void DeleteExpiredRequests();
        PasswordResetRequest ResetPassword(PasswordResetRequest request);
        Task<bool> SendResetLinkEmail(PasswordResetRequest request, string baseUrl);
        Task<bool> SendConfirmationEmail(PasswordResetRequest r);
        string GetBaseUrl(string portal);
    }
}
