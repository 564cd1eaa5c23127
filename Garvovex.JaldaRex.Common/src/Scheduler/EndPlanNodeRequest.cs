/*
 * Request sent by EndPlanNode, carrying its progress and tolerance; the base receives an empty
 * Guid and string.
 */
using Garvovex.Printing;
using System;

namespace Garvovex.JaldaRex.Common.Scheduler
{
    public class EndPlanNodeRequest : BaseContentNodeRequest
    {

        public EndPlanNodeRequest(Guid executionId) : base(Guid.Empty, string.Empty, executionId)
        {
        }
        public float NodeProgress { get; set; }
        public float ProgressTolerance { get; set; }


    }
}
