/*
 * Named queue with an explicit Connect and Close lifecycle.
 */
namespace Garvovex.JaldaRex.Common.Messaging
{
    public interface IQueue
    {
        void Connect();

        void Close();

        string Name { get; }
    }
}
