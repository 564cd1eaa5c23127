/*
 * Carries one status string for an on-demand request patch, unchecked by this class.
 */
using Garvovex.JaldaRex.WebEngine.Swagger;

namespace Garvovex.JaldaRex.WebEngine.Model.API
{
    public class ApiOnDemandRequestStatusPatch
    {
        private string status;

        public string Status
        {
            get => status;
            set => status = value;
        }
    }
}
