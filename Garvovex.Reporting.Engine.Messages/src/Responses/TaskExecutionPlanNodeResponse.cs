/*
 * Node response without extra fields. JSON deserialization uses the protected constructor, and the
 * public one binds it to a request.
 */
using Newtonsoft.Json;
using Garvovex.Printing;

namespace Garvovex.Reporting.Engine.Messages.Responses
{
    public class TaskExecutionPlanNodeResponse : BaseContentNodeResponse
    {
        [JsonConstructor]
        protected TaskExecutionPlanNodeResponse()
        { }

        public TaskExecutionPlanNodeResponse(IContentNodeRequest request)
            : base(request)
        {}
    }    
}
