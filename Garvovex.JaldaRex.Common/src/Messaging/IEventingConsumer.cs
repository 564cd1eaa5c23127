/*
 * Consumer that delivers incoming messages through a Received event carrying properties and body.
 */
using System;

namespace Garvovex.JaldaRex.Common.Messaging
{
    public interface IEventingConsumer: IConsumer
    {
        event EventHandler<IReceivedEventArgs> Received;
    }
}
