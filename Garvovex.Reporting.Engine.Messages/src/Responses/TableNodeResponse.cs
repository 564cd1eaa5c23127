/*
 * Response carrying table output as raw bytes along with the TableExportedFormat it is in; the
 * Requests namespace import supplies that type.
 */
using Newtonsoft.Json;
using Garvovex.Printing;
using Garvovex.Reporting.Engine.Messages.Requests;

namespace Garvovex.Reporting.Engine.Messages.Responses
{
    public class TableNodeResponse : BaseContentNodeResponse
    {
        [JsonConstructor]
        protected TableNodeResponse()
        {
        }

        public TableNodeResponse(IContentNodeRequest request) : base(request)
        {
        }

        public byte[] RawBytes { get; set; }

        public TableExportedFormat ExportedFormat { get; set; }
    }
}
