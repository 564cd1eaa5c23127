/*
 * Has two constructors: a parameterless one that Json.NET uses to deserialise, and one that copies
 * fields from the request being answered.
 */
using Newtonsoft.Json;

namespace Garvovex.Printing
{
    public abstract partial class BaseContentNodeResponse : BaseContentResponse, IContentNodeResponse
    {
        [JsonConstructor]
        protected BaseContentNodeResponse()
        {
        }

        protected BaseContentNodeResponse(IContentNodeRequest request)
            : base(request)
        {
        }
    }
}
