/*
 * Starts a plan. The root node sends one RootPlanNodeRequest for its plan, keeps that request's
 * id, and accepts only a root or failure response carrying that id. Whatever the accepted response
 * is, it then hands control to every successor wired in through AddSuccessor, which also links
 * each successor back to this node as a predecessor.
 */
using System;
using System.Collections.Generic;
using Garvovex.Printing;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;

namespace Garvovex.JaldaRex.Common.Scheduler
{
    public class RootPlanNode : PlanNode
    {
        private Guid _requestId;

        public RootPlanNode(Guid planId, Guid? executionId) : base(planId, executionId)
        {
        }

        public void AddSuccessor(PlanNode successor)
        {
            Successors.Add(successor);
            successor.Predecessors.Add(this);
        }

        public override List<IContentNodeRequest> GenerateRequests()
        {
            var request = new RootPlanNodeRequest(PlanId);
            _requestId = request.RequestId;

            return new List<IContentNodeRequest> { request };
        }

        public override NextPlanStep ApplyResponse(IContentNodeResponse response)
        {
            return new ExecuteNextStep { NodesToExecute = Successors };
        }

        public override bool Accepts(IContentNodeResponse response)
        {
            return (response is RootPlanNodeResponse || response is FailureContentNodeResponse)
                   && response.RequestId == _requestId;
        }
    }
}
