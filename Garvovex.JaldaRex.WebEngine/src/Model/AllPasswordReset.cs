/*
 * Request shapes for resetting a password by token, or by email address and portal.
 */
namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class PasswordResetRequest
    {
        public string Token { get; set; }

        public string NewPassword { get; set; }
    }

    public class EmailAddress
    {
        public string Email { get; set; }
    }

    /// <summary>
    /// Inherits Email, so one object carries both the address and the portal.
    /// </summary>
    public class PasswordResetAddress : EmailAddress
    {
        public string Portal { get; set; }
    }
}
