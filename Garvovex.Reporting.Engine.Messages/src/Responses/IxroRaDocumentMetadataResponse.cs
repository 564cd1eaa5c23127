/*
 * Response to a document metadata request, carrying the metadata object and a byte array cache.
 * The protected constructor serves JSON deserialization, and the public one binds the response to
 * its request.
 */
using Garvovex.Reporting.Common;
using Garvovex.Printing;
using Newtonsoft.Json;
using Garvovex.Reporting.Engine.Messages.Requests;

namespace Garvovex.Reporting.Engine.Messages.Responses
{
    public class IxroRaDocumentMetadataResponse : BaseContentResponse
    {
        [JsonConstructor]
        protected IxroRaDocumentMetadataResponse() { }
        public IxroRaDocumentMetadataResponse(IContentRequest request)
             : base(request) { }

        public byte[] Cache { get; set; }
        public IxroRaDocumentMetadata Metadata { get; set; }
    }
}
