namespace Garvovex.JaldaRex.Common.Messaging
{
    /// <summary>
    /// Sends straight to its queue, with no exchange of its own.
    /// </summary>
    public interface ISimpleProducer : ISingleQueueProducer
    {
    }
}
