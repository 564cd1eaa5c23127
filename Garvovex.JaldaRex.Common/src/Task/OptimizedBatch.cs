/*
 * Pairs filter sets with report configurations; Size counts every combination, so 3 filter sets
 * and 4 configs give 12.
 */
using System;

namespace Garvovex.JaldaRex.Common.Task
{
    public class OptimizedBatch
    {
        public OptimizedBatch(Guid[] filterSetIds, Guid[] reportConfigIds)
        {
            FilterSetIds = filterSetIds;
            ReportConfigIds = reportConfigIds;
        }

        public Guid[] FilterSetIds { get; private set; }

        public Guid[] ReportConfigIds { get; private set; }
        public int Size => FilterSetIds.Length*ReportConfigIds.Length;
    }
} 
