/*
 * Counters for one task run: elapsed time, paired started and finished counts for the resolution,
 * production and publishing phases, and report failures.
 */
using System;

namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class TaskExecutionStats
    {
        public TimeSpan ElapsedTime { get; set; }

        public int StartedResolution { get; set; }

        public int FinishedResolution { get; set; }

        public int StartedProduction { get; set; }

        public int FinishedProduction { get; set; }

        public int StartedPublishing { get; set; }

        public int FinishedPublishing { get; set; }

        public int ReportFailures { get; set; }
    }
}
