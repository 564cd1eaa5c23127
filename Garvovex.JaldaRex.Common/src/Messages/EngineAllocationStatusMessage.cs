/*
 * Reports, for one engine, the state of each allocated connection. Each entry records timings,
 * resolver buffer use, reload times and any error, along with the allocation map timestamp it
 * answers to.
 */
using System;
using System.Collections.Generic;

using EasyNetQ;

namespace Garvovex.JaldaRex.Common.Messages
{
    public class EngineAllocationStatusMessage
    {
        public EngineAllocationStatusMessage()
        {
            // Starting with an empty list lets a new status be filled without a null check.
            ConnectionAllocations = new List<ConnectionAllocation>();
        }

        public Guid EngineId { get; set; }

        public DateTime LastAllocationMapTimestamp { get; set; }

        public List<ConnectionAllocation> ConnectionAllocations { get; set; }

        public class ConnectionAllocation
        {
            public Guid ConnectionId { get; set; }

            public string ConnectionString { get; set; }

            public ConnectionStatus Status { get; set; }

            /// <summary>
            /// Null when no startup duration is known.
            /// </summary>
            public int? StartupMillis { get; set; }

            public int? ShutdownMillis { get; set; }

            public DateTime AllocationMapTimestamp { get; set; }

            public int ResolverBufferMaxSize { get; set; }

            public int ResolverBufferUsage { get; set; }

            public string ErrorMessage { get; set; }

            public DateTime? LastDocumentReloadTimestamp { get; set; }

            public DateTime? LastMetadataReloadTimestamp { get; set; }

            public bool IsDiagnosticMessage { get; set; }
        }

        /// <summary>
        /// Json.NET writes enums as numbers by default, so reordering these members changes the
        /// wire values.
        /// </summary>
        public enum ConnectionStatus
        {
            Connecting,
            Connected,
            Disconnecting,
            Disconnected,
            Error,
            Ok,
            ResourceDown
        }
    }
}
