/*
 * Abstract base for a node in a plan graph: it carries plan, node and optional execution ids plus
 * predecessor and successor links, and subclasses produce content requests and apply the responses
 * they accept.
 */
using System;
using System.Collections.Generic;
using Garvovex.Printing;

namespace Garvovex.JaldaRex.Common.Scheduler
{
    public abstract class PlanNode
    {
        public Guid PlanId { get; protected set; }
        public Guid NodeId { get; protected set; }
        public Guid? ExecutionId { get; protected set; }
        public List<PlanNode> Predecessors { get; protected set; }
        public List<PlanNode> Successors { get; protected set; }

        protected PlanNode(Guid planId, Guid? executionId)
        {
            PlanId = planId;
            ExecutionId = executionId;
            Predecessors = new List<PlanNode>();
            Successors = new List<PlanNode>();
            // Each node gets a fresh random id, and both link lists start empty.
            NodeId = Guid.NewGuid();
        }
                
        public abstract List<IContentNodeRequest> GenerateRequests();
        public abstract NextPlanStep ApplyResponse(IContentNodeResponse response);
        public abstract bool Accepts(IContentNodeResponse response);
    }
}
