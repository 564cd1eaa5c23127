/*
 * Represents the task-execution step of a plan. It sends one TaskExecutionPlanNodeRequest,
 * remembers its id, and accepts only a matching task-execution or failure response. Successors are
 * attached through typed AddSuccessor overloads that also record this node as their predecessor,
 * so only the four listed node types can follow it.
 */
using System;
using System.Collections.Generic;
using Garvovex.Printing;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;

namespace Garvovex.JaldaRex.Common.Scheduler
{
    public class TaskExecutionPlanNode : PlanNode
    {
        private Guid requestId;

        public TaskExecutionPlanNode(Guid planId, Guid? executionId) : base(planId, executionId)
        {
        }

        public void AddSuccessor(ReportFailurePlanNode successor)
        {
            Successors.Add(successor);
            successor.Predecessors.Add(this);
        }

        public void AddSuccessor(ReportGenerationPlanNode successor)
        {
            Successors.Add(successor);
            successor.Predecessors.Add(this);
        }

        public void AddSuccessor(VerifyReportFiltersPlanNode successor)
        {
            Successors.Add(successor);
            successor.Predecessors.Add(this);
        }
        public void AddSuccessor(EndPlanNode successor)
        {
            Successors.Add(successor);
            successor.Predecessors.Add(this);
        }

        public override List<IContentNodeRequest> GenerateRequests()
        {
            var request = new TaskExecutionPlanNodeRequest(PlanId);
            // The id is overwritten on each call, so Accepts matches only the latest request.
            requestId = request.RequestId;

            return new List<IContentNodeRequest> { request };
        }

        public override NextPlanStep ApplyResponse(IContentNodeResponse response)
        {
            // Whatever the response, only filter-verification, report-generation and
            // report-failure successors are started; an EndPlanNode successor stays in Successors
            // but is not returned here.
            return new ExecuteNextStep { NodesToExecute = Successors.FindAll(n=>n is VerifyReportFiltersPlanNode || n is ReportGenerationPlanNode || n is ReportFailurePlanNode) };
        }

        public override bool Accepts(IContentNodeResponse response)
        {
            return (response is TaskExecutionPlanNodeResponse || response is FailureContentNodeResponse) 
                   && response.RequestId == requestId;
        }
    }
}
