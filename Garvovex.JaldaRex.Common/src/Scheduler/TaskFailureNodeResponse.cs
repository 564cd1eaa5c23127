/*
 * Answers a task-failure request: the public constructor ties it to that request, and the
 * protected one lets Json.NET deserialize it.
 */
using Newtonsoft.Json;
using Garvovex.Printing;

namespace Garvovex.JaldaRex.Common.Scheduler
{
    public class TaskFailureNodeResponse : BaseContentNodeResponse
    {
        [JsonConstructor]
        protected TaskFailureNodeResponse()
        {
        }

        public TaskFailureNodeResponse(IContentNodeRequest request) : base(request)
        {
        }
    }
}
