using System.Collections.Generic;

namespace Garvovex.JaldaRex.Common.Messages
{
    /// <summary>
    /// The scheduler's current allocation plan, per connection, as the plan monitor shows it.
    /// </summary>
    public class PlanMonitorMessage
    {
        public List<PlanMonitorConnection> Connections { get; set; }
    }

    /// <summary>
    /// One connection of the plan: its engines and its aggregated workload.
    /// </summary>
    public class PlanMonitorConnection
    {
        public List<PlanMonitorEngine> Engines { get; set; } = new List<PlanMonitorEngine>();
        public long Workload { get; set; }
        public long PrioritizedWorkload { get; set; }
        public long PrioritizedWeightedWorkload { get; set; }
        public string DynConnWeight { get; set; }
        public int Requests { get; set; }
        public int StartUpTime { get; set; }
        public int ShutDownTime { get; set; }
    }

    /// <summary>
    /// How many cores of one engine the plan gives a connection, and how that changes.
    /// </summary>
    public class PlanMonitorEngine
    {
        public string EngineId { get; set; }
        public int ExpectedCores { get; set; }
        public int ConnectingConnections { get; set; }
        public int DisconnectingConnections { get; set; }
        public bool AllocationInError { get; set; }
        public int ConnectedConnections { get; set; }
        public int ExpectedCoreShift { get; set; }
        public int TotalCores { get; set; }
    }
}
