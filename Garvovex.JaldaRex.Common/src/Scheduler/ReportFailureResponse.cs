/*
 * Success reply to a ReportFailureRequest; the protected constructor serves Newtonsoft.Json
 * deserialization.
 */
using Newtonsoft.Json;
using Garvovex.Printing;

namespace Garvovex.JaldaRex.Common.Scheduler
{
    public class ReportFailureResponse: BaseContentNodeResponse
    {
        [JsonConstructor]
        protected ReportFailureResponse() { }
        public ReportFailureResponse(IContentNodeRequest request) : base(request) { }
    }
}
