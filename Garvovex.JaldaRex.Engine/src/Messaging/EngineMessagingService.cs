/*
 * Connects the communication connection and then the messaging servers built from registered
 * factories. Each Connect opens the connection, calls every factory again and connects the
 * resulting servers in order. Disconnect and Dispose only disconnect the connection and leave the
 * servers as they are.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garvovex.JaldaRex.Common.Messaging;

namespace Garvovex.JaldaRex.Engine.Messaging
{
    class EngineMessagingService : IEngineMessagingService, IDisposable
    {
        private readonly ICommunicationConnection _communicationConnection;
        private readonly IEnumerable<Func<IEngineMessagingServer>> _serverFactories;

        private IEngineMessagingServer[] _servers;

        public EngineMessagingService(
            ICommunicationConnection communicationConnection,
            IEnumerable<Func<IEngineMessagingServer>> serverFactories)
        {
            _communicationConnection = communicationConnection;

            // A null factory list is treated as empty, so Connect then opens only the connection.
            _serverFactories = serverFactories ?? Enumerable.Empty<Func<IEngineMessagingServer>>();
        }

        public void Connect()
        {
            _communicationConnection.Connect();

            _servers = _serverFactories.Select((f) => f.Invoke()).ToArray();

            foreach (var s in _servers)
            {
                s.Connect();
            }
        }

        public void Disconnect()
        {
            _communicationConnection.Disconnect();
        }

        void IDisposable.Dispose()
        {
            _communicationConnection.Disconnect();
        }
    }
}
