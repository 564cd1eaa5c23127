/*
 * Response returning a list of field metadata values for a request. Values stays null until set,
 * and the protected constructor serves JSON deserialization.
 */
using System.Collections.Generic;
using Garvovex.Printing;
using Newtonsoft.Json;
using Garvovex.Reporting.Engine.Messages.Requests;

namespace Garvovex.Reporting.Engine.Messages.Responses
{
    public class FieldFiltredValuesResponse : BaseContentResponse
    {
        [JsonConstructor]
        protected FieldFiltredValuesResponse() { }
        public FieldFiltredValuesResponse(IContentRequest request)
            : base(request) { }
        public List<FieldMetadataValue> Values { get; set; }
    }
}
