/*
 * Two contracts: a messaging service that connects and disconnects, and a server that only
 * connects.
 */
namespace Garvovex.JaldaRex.Engine.Messaging
{
    public interface IEngineMessagingService
    {
        void Connect();
        void Disconnect();
    }

    internal interface IEngineMessagingServer
    {
        void Connect();
    }
}
