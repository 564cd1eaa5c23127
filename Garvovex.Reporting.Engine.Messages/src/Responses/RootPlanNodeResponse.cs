/*
 * Node response that adds no data of its own. JSON uses the protected constructor, and callers
 * bind it to a request.
 */
using Newtonsoft.Json;
using Garvovex.Printing;

namespace Garvovex.Reporting.Engine.Messages.Responses
{
    public class RootPlanNodeResponse : BaseContentNodeResponse
    {
        [JsonConstructor]
        protected RootPlanNodeResponse()
        { }

        public RootPlanNodeResponse(IContentNodeRequest request)
            : base(request)
        { }
    }
}
