/*
 * Response that carries a column's data type and raw bytes; Json.NET uses the protected
 * parameterless constructor to rebuild it.
 */
using Newtonsoft.Json;
using Garvovex.Printing;

namespace Garvovex.Reporting.Engine.Messages.Responses {
    public class ColumnNodeResponse : BaseContentNodeResponse {
        [JsonConstructor]
        protected ColumnNodeResponse() {
        }

        public ColumnNodeResponse(IContentNodeRequest request) : base(request) {
        }

        public ColumnType DataType { get; set; }
        public byte[] RawBytes { get; set; }
    }
}
