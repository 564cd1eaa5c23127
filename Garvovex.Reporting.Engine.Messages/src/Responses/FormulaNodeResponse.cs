/*
 * Formula node response that holds the result both as a raw object and as display text. JSON
 * deserialization uses the protected constructor.
 */
using Garvovex.Printing;
using Garvovex.Reporting.Engine.Messages.Requests;
using Newtonsoft.Json;

namespace Garvovex.Reporting.Engine.Messages.Responses
{
    public class FormulaNodeResponse : BaseContentNodeResponse
    {
        [JsonConstructor]
        protected FormulaNodeResponse()
        { }

        public FormulaNodeResponse(IContentNodeRequest request)
            : base(request)
        { }

        public object Value { get; set; }
        public string DisplayValue { get; set; }
    }
}
