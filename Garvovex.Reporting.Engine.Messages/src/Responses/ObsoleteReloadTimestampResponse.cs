/*
 * Content-level and node-level failure responses that add no state; their type alone marks this
 * failure.
 */
namespace Garvovex.Reporting.Engine.Messages.Responses
{
    public class ObsoleteReloadTimestampResponse : Garvovex.Printing.FailureContentResponse
    {
        public ObsoleteReloadTimestampResponse() { }
    }

    public class ObseoleteReloadTimestampNodeResponse : Garvovex.Printing.FailureContentNodeResponse
    {
          public ObseoleteReloadTimestampNodeResponse() { }
    }
}
