/*
 * Response for a title with the same shape as SingleValueNodeResponse, a raw Value plus its
 * DisplayValue text, built by Json.NET or bound to a request.
 */
using Newtonsoft.Json;
using Garvovex.Printing;

namespace Garvovex.Reporting.Engine.Messages.Responses
{
    public class TitleNodeResponse : BaseContentNodeResponse
    {
        [JsonConstructor]
        protected TitleNodeResponse()
        {
        }

        public TitleNodeResponse(IContentNodeRequest request) : base(request)
        {
        }

        public object Value { get; set; }

        public string DisplayValue { get; set; }
    }
}
