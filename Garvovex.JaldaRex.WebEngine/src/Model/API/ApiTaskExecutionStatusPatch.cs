/*
 * Carries one status string for a task execution patch, unchecked by this class.
 */
using Garvovex.JaldaRex.WebEngine.Swagger;

namespace Garvovex.JaldaRex.WebEngine.Model.API
{
    public class ApiTaskExecutionStatusPatch
    {
        private string status;

        public string Status
        {
            get => status;
            set => status = value;
        }
    }
}
