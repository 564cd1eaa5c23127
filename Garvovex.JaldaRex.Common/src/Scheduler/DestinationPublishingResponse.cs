/*
 * Success reply to a publishing request; it is created from its request through the base class and
 * carries no data of its own.
 */
namespace Garvovex.JaldaRex.Common.Scheduler
{
    using Garvovex.Printing;
    using Newtonsoft.Json;

    public class DestinationPublishingResponse : BaseContentNodeResponse
    {
        [JsonConstructor]
        protected DestinationPublishingResponse() { }

        public DestinationPublishingResponse(IContentNodeRequest request)
            : base(request)
        {
        }
    }
}
