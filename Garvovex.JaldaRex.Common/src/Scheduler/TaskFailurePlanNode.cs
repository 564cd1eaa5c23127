/*
 * Reports a task failure as the last step of a plan branch. It sends one TaskFailureNodeRequest
 * holding the exception and progress values, accepts only a matching task-failure or failure
 * response, and then returns an empty node list so nothing else runs.
 */
using System;
using System.Collections.Generic;
using Garvovex.Printing;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;

namespace Garvovex.JaldaRex.Common.Scheduler
{
    public class TaskFailurePlanNode : PlanNode, IProgressPlanNode
    {
        private Guid _requestId;

        public Exception Exception { get; set; }
        public Guid TaskId { get; set; }

        public TaskFailurePlanNode(Guid planId, Guid? executionId) : base(planId, executionId)
        {
            // Progress defaults to complete (1) with a tolerance of 0.0002; both can be changed
            // before GenerateRequests copies them into the request.
            NodeProgress = 1;
            ProgressTolerance = 0.0002f;
        }

        public override List<IContentNodeRequest> GenerateRequests()
        {
            // PlanId goes to the constructor, but the request's ExecutionId is then set to the
            // node's execution id, or to an empty Guid when that is null.
            var request = new TaskFailureNodeRequest(PlanId)
            {
                Exception = Exception,
                ExecutionId = ExecutionId ?? Guid.Empty,
                NodeProgress = NodeProgress,
                ProgressTolerance = ProgressTolerance
            };

            _requestId = request.RequestId;

            return new List<IContentNodeRequest> { request };
        }

        public override NextPlanStep ApplyResponse(IContentNodeResponse response)
        {
            return new ExecuteNextStep { NodesToExecute = new List<PlanNode>() };
        }

        public override bool Accepts(IContentNodeResponse response)
        {
            return (response is TaskFailureNodeResponse || response is FailureContentNodeResponse)
                    && response.RequestId == _requestId;
        }

        public float NodeProgress { get; set; }

        public float ProgressTolerance { get; set; }
    }
}
