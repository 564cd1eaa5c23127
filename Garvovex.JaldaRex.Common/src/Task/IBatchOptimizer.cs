/*
 * Collects filter set and report config id pairs, then splits them into optimized batches limited
 * by a maximum size and a time limit.
 */
using System;
using System.Collections.Generic;

namespace Garvovex.JaldaRex.Common.Task
{
    public interface IBatchOptimizer
    {
        void AddEntry(Guid filterSetId, Guid reportConfigId);

        List<OptimizedBatch> Optimize(int maxBatchSize, TimeSpan timeLimit);
    }
}
