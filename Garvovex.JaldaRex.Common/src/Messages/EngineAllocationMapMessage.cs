/*
 * Describes, for one engine, which connections it is allocated and the resolver and buffer sizing
 * for each. The map carries a timestamp and an expiry in milliseconds.
 */
using System;
using System.Collections.Generic;

using EasyNetQ;

namespace Garvovex.JaldaRex.Common.Messages
{
    public class EngineAllocationMapMessage
    {
        public EngineAllocationMapMessage()
        {
            // Starting with an empty list lets a new map be filled without a null check.
            ConnectionAllocations = new List<ConnectionAllocation>();
        }

        public Guid EngineId { get; set; }

        public List<ConnectionAllocation> ConnectionAllocations { get; set; }

        public DateTime Timestamp { get; set; }

        public int ExpirationTimeMillis { get; set; }

        public class ConnectionAllocation
        {
            public Guid ConnectionId { get; set; }

            public string ConnectionString { get; set; }

            public int ResolversCount { get; set; }

            public int BufferMaxSize { get; set; }

            public int BufferExceedingRequestsAllowed { get; set; }

            public int ResolverBufferMaxBatchSize { get; set; }

            /// <summary>
            /// Null when no navigator timestamp is expected.
            /// </summary>
            public DateTime? ExpectedNavigatorTimestamp { get; set; }
        }
    }
}
