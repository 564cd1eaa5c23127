/*
 * Final step of a plan. GenerateRequests issues one EndPlanNodeRequest carrying the node's
 * progress value and tolerance. Accepts then matches only an EndPlanNodeResponse or
 * FailureContentNodeResponse with that request's id. ApplyResponse answers either kind with an
 * ExecuteNextStep holding an empty list, so no node runs after this one.
 */
using Garvovex.Printing;
using System;
using System.Collections.Generic;

namespace Garvovex.JaldaRex.Common.Scheduler
{
    public class EndPlanNode : PlanNode, IProgressPlanNode
    {
        public bool CompletedWithWarnings { get; set; }

        private EndPlanNodeRequest _generatedRequest;

        public EndPlanNode(Guid planId, Guid? executionId) : base(planId, executionId)
        {

            // Progressed nodes are set up with 1 to prevent negative progressions in case the node fails
            NodeProgress = 1;
            ProgressTolerance = 0.0002f;

        }

        public override List<IContentNodeRequest> GenerateRequests()
        {
            var request = new EndPlanNodeRequest(PlanId)
            {
                NodeProgress = NodeProgress,
                ProgressTolerance = ProgressTolerance
            };
            // Kept so Accepts can match replies by RequestId; calling GenerateRequests again
            // replaces it, and replies to the earlier request stop matching.
            _generatedRequest = request;
            return new List<IContentNodeRequest> { request };
        }


        public override NextPlanStep ApplyResponse(IContentNodeResponse response)
        {
            var successResponse = response as EndPlanNodeResponse;
            // Success and failure end the plan the same way: nothing further is scheduled.
            if (successResponse != null || response is FailureContentNodeResponse)
            {
                return new ExecuteNextStep
                       {
                           NodesToExecute = new List<PlanNode>()
                       };
            }

            // Only responses that Accepts rejects reach this throw, because both accepted types
            // are handled above.
            throw new ArgumentException("Cannot process response in EndPlanNode. Type is not supported.");
        }

        public override bool Accepts(IContentNodeResponse response)
        {
            // Must only be called after GenerateRequests, because _generatedRequest is null until
            // then.
            return (response is FailureContentNodeResponse || response is EndPlanNodeResponse) &&
                   response.RequestId == _generatedRequest.RequestId;
        }

        public float NodeProgress { get; set; }
        public float ProgressTolerance { get; set; }
    }
}
