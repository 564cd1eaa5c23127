/*
 * Response carrying one descriptive filter field value for a dataset field node. The protected
 * constructor serves JSON deserialization, and the public one ties the response to its request.
 */
using Newtonsoft.Json;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Printing;


namespace Garvovex.Reporting.Engine.Messages.Responses
{
    public class DatasetFieldNodeResponse: BaseContentNodeResponse
    {
        [JsonConstructor]
        protected DatasetFieldNodeResponse()
        { }

        public DatasetFieldNodeResponse(IContentNodeRequest request) 
            : base(request)
        { }
        
        public DescriptiveFilterFieldValue Value { get; set; }
    }

    
}
