using System.Collections.Generic;
using System.Linq;

namespace Garvovex.JaldaRex.Common.Scheduler
{
    /// <summary>
    /// Walks a plan from a node: every node reachable through Successors that is a T, each once,
    /// the node itself not included.
    /// </summary>
    public static class PlanNodeExtensions
    {
        public static List<T> RetrieveAllSuccessorNodesOfType<T>(this PlanNode node)
        {
            var seen = new HashSet<PlanNode>();
            var pending = new Stack<PlanNode>(node.Successors);
            while (pending.Count > 0)
            {
                var current = pending.Pop();
                if (current == null || !seen.Add(current))
                    continue;
                foreach (var successor in current.Successors)
                    pending.Push(successor);
            }
            return seen.OfType<T>().ToList();
        }
    }
}
