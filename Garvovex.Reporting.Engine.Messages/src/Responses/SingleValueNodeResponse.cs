/*
 * Response holding one value both as a raw object and as display text; the protected parameterless
 * constructor is for Json.NET, the other binds it to its request.
 */
using Newtonsoft.Json;
using Garvovex.Printing;

namespace Garvovex.Reporting.Engine.Messages.Responses
{
    public class SingleValueNodeResponse : BaseContentNodeResponse
    {
        [JsonConstructor]
        protected SingleValueNodeResponse()
        {
        }

        public SingleValueNodeResponse(IContentNodeRequest request) : base(request)
        {
        }

        public object Value { get; set; }

        public string DisplayValue { get; set; }
    }
}
