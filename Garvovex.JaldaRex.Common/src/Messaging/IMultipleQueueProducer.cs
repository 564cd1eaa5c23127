/*
 * Producer that can be bound to one or more queues through Bind.
 */
namespace Garvovex.JaldaRex.Common.Messaging
{
    public interface IMultipleQueueProducer : IProducer
    {
        void Bind(IQueue queue);
    }
}
