/*
 * Settable per-connection figures: raw, prioritised and weighted prioritised load, startup and
 * shutdown times, and request count.
 */
namespace Garvovex.JaldaRex.Scheduler.Service
{
    public class OptimizerConnectionInfo
    {
        public long Load { get; set; }

        public long PrioritizedLoad { get; set; }

        public long WeightedPrioritizedLoad { get; set; }

        public int StartupTime { get; set; }

        public int ShutdownTime { get; set; }

        public int RequestCount { get; set; }
    }
}
