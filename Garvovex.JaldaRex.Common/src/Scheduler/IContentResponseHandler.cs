/*
 * Callbacks for each content request: response, termination and error, with timeout callbacks
 * inherited from IContentTimeoutHandler.
 */
using Garvovex.Printing;
using System;

namespace Garvovex.JaldaRex.Common.Scheduler
{
    public interface IContentResponseHandler : IContentTimeoutHandler
    {
        void OnResponse(IContentRequest request, IContentResponse response);

        void OnTerminate(IContentRequest request);

        void OnError(IContentRequest request, Exception exception);
    }
}
