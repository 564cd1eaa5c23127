/*
 * Node response carrying the materialized filter sequence for its request. JSON deserialization
 * builds it through the protected constructor before filling the property.
 */
using Garvovex.Printing.Filters;
using Newtonsoft.Json;

namespace Garvovex.Reporting.Engine.Messages.Responses
{
    public class FilterMaterializationResponse : Printing.BaseContentNodeResponse
    {
        [JsonConstructor]
        protected FilterMaterializationResponse()
        { }

        public FilterMaterializationResponse(Printing.IContentNodeRequest request)
            : base(request)
        { }

        public FilterSequence FilterSequenceMaterialized { get; set; }
    }
}
