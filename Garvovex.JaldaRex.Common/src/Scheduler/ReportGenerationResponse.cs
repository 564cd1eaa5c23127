/*
 * Success reply to a ReportGenerationRequest. ReportGenerationPlanNode copies its Template,
 * ContentTree and OutputSettings onto each artifact successor. The protected constructor serves
 * Newtonsoft.Json.
 */
using Newtonsoft.Json;
using Garvovex.Printing;
using Garvovex.Printing.Producer;
using Garvovex.Printing.Trees;
using Garvovex.Printing.Trees.Template;

namespace Garvovex.JaldaRex.Common.Scheduler
{
    public class ReportGenerationResponse : BaseContentNodeResponse
    {
        public Template Template { get; set; }
        public ContentTree ContentTree { get; set; }
        public OutputSettings OutputSettings { get; set; }

        [JsonConstructor]
        protected ReportGenerationResponse() { }
        public ReportGenerationResponse(IContentNodeRequest request) : base(request) { }
    }
}
