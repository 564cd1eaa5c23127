/*
 * Starts processing of a plan node and aborts a whole plan by id.
 */
using Garvovex.JaldaRex.Common.Scheduler;
using System;

namespace Garvovex.JaldaRex.Common.Scheduler
{
    public interface IPlanNodeExecutor
    {
        void StartProcessing(PlanNode node);

        void AbortPlan(Guid planId);
    }
}
