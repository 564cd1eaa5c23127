/*
 * Event data for one received message: its properties and its raw body bytes.
 */
namespace Garvovex.JaldaRex.Common.Messaging
{
    public interface IReceivedEventArgs
    {
        IBasicProperties BasicProperties { get; set; }

        byte[] Body { get; set; }
    }
}
