/*
 * Results a plan node returns after a reply: keep waiting, or run the listed nodes.
 */
using System.Collections.Generic;

namespace Garvovex.JaldaRex.Common.Scheduler
{
    public class NextPlanStep
    { }

    public class WaitForCompletion : NextPlanStep
    { }

    public class ExecuteNextStep : NextPlanStep
    {
        public List<PlanNode> NodesToExecute { get; set; }
    }
}
