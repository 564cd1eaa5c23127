/*
 * Response carrying a report as raw bytes plus the name of its format; Json.NET builds it through
 * the protected constructor, code through the request-bound one.
 */
using Newtonsoft.Json;
using Garvovex.Printing;

namespace Garvovex.Reporting.Engine.Messages.Responses
{
    public class SomethingReportNodeResponse : BaseContentNodeResponse
    {
        [JsonConstructor]
        protected SomethingReportNodeResponse()
        {
        }

        public SomethingReportNodeResponse(IContentNodeRequest request) : base(request)
        {
        }

        public byte[] RawBytes { get; set; }

        public string ReportFormat { get; set; }
    }
}
