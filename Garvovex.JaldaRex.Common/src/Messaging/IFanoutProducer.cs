/*
 * Multi-queue producer that also declares its exchange by name through Declare.
 */
namespace Garvovex.JaldaRex.Common.Messaging
{
    public interface IFanoutProducer: IMultipleQueueProducer
    {
        void Declare(string name);
    }
}
