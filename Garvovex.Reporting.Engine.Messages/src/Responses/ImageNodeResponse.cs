/*
 * Node response that returns an image as a raw byte array. JSON deserialization builds it through
 * the protected constructor.
 */
using Garvovex.Printing;
using Newtonsoft.Json;

namespace Garvovex.Reporting.Engine.Messages.Responses
{
    public class ImageNodeResponse : BaseContentNodeResponse
    {
        [JsonConstructor]
        protected ImageNodeResponse()
        { }

        public ImageNodeResponse(IContentNodeRequest request) 
            : base(request)
        { }

        public byte[] RawBytes { get; set; }
    }
}
