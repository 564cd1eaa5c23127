/*
 * Response that carries a cell's raw bytes; Json.NET uses the protected parameterless constructor
 * to rebuild it.
 */
using Newtonsoft.Json;
using Garvovex.Printing;

namespace Garvovex.Reporting.Engine.Messages.Responses {
    public class CellNodeResponse : BaseContentNodeResponse {
        [JsonConstructor]
        protected CellNodeResponse() {
        }

        public CellNodeResponse(IContentNodeRequest request) : base(request) {
        }

        public byte[] RawBytes { get; set; }
    }
}
