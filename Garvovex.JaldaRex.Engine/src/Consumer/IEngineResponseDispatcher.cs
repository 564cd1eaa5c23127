/*
 * Single-method contract through which content responses are sent on.
 */
using Garvovex.Printing;

namespace Garvovex.JaldaRex.Engine.Consumer
{
    public interface IEngineResponseDispatcher
    {
        void SendResponse(IContentResponse response);
    }
}
