namespace Garvovex.JaldaRex.Common.Messaging
{
    /// <summary>
    /// Sends to the one queue it was made for.
    /// </summary>
    public interface ISingleQueueProducer : IProducer
    {
    }
}
