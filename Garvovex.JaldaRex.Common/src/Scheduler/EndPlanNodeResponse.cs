/*
 * Reply EndPlanNode accepts as success; the protected parameterless constructor lets
 * Newtonsoft.Json create it when deserializing.
 */
using Newtonsoft.Json;
using Garvovex.Printing;

namespace Garvovex.JaldaRex.Common.Scheduler
{
    public class EndPlanNodeResponse : BaseContentNodeResponse
    {
        [JsonConstructor]
        protected EndPlanNodeResponse() { }

        public EndPlanNodeResponse(IContentNodeRequest request) : base(request)
        {
        }
    }
}
