/*
 * Sends a raw byte body, optionally together with a dictionary of arguments.
 */
using System.Collections.Generic;

namespace Garvovex.JaldaRex.Common.Messaging
{
    public interface IProducer
    {
        void Send(byte[] body);
        void Send(byte[] body, IDictionary<string, object> arguments);
    }
}
