/*
 * An exception that carries the optimizer's inputs as settable properties: buffer size,
 * per-connection info, per-engine thread limits, the current plan, and connecting, disconnecting
 * and errored allocations.
 */
namespace Garvovex.JaldaRex.Scheduler.Service
{
    using System;
    using System.Collections.Generic;

    public class ImpossibleOptimizationException : Exception
    {
        public int BufferSize { get; set; }

        public Dictionary<string, OptimizerConnectionInfo> ConnectionsInfo { get; set; }

        public Dictionary<Guid, int> EngineMaxThreads { get; set; }

        public Table<string, Guid, int> CurrentPlan { get; set; }

        public Table<string, Guid, int> ConnectingConnections { get; set; }

        public Table<string, Guid, int> DisconnectingConnections { get; set; }

        public Table<string, Guid, bool> ErrorAllocations { get; set; }
    }
}
