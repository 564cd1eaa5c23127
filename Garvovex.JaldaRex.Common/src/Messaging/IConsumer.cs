namespace Garvovex.JaldaRex.Common.Messaging
{
    /// <summary>
    /// Receives the messages of one queue.
    /// </summary>
    public interface IConsumer
    {
    }
}
