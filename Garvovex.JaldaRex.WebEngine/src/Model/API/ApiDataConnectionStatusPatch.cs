/*
 * Carries a single status string for a data connection patch.
 */
namespace Garvovex.JaldaRex.WebEngine.Model.API
{
    public class ApiDataConnectionStatusPatch
    {
        public string Status { get; set; }
    }
}
