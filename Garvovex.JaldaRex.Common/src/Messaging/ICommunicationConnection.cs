/*
 * Opens and closes a messaging connection through a Connect and Disconnect pair.
 */
namespace Garvovex.JaldaRex.Common.Messaging
{
    public interface ICommunicationConnection
    {
        void Connect();

        void Disconnect();
    }
}
