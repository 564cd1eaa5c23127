/*
 * Handles content requests together with a response handler, and processes responses separately.
 */
using Garvovex.Printing;

namespace Garvovex.JaldaRex.Common.Scheduler
{
    public interface IContentRequestService
    {
        void Process(IContentRequest request, IContentResponseHandler responseHandler);

        void Process(IContentResponse response);
    }
}
