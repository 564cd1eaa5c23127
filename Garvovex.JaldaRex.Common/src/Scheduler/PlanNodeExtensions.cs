using System.Collections.Generic;
using System.Linq;

namespace Garvovex.JaldaRex.Common.Scheduler
{
    public static class PlanNodeExtensions
    {
        /// <summary>
        /// The nodes below this one (its successors, theirs, and so on), each once, that are a T;
        /// the node itself is not included.
        /// </summary>
        public static List<T> RetrieveAllNodesOfType<T>(this PlanNode node)
        {
            var visited = new HashSet<PlanNode> { node };
            var found = new List<T>();
            var pending = new Stack<PlanNode>(node.Successors ?? Enumerable.Empty<PlanNode>());
            while (pending.Count > 0)
            {
                var current = pending.Pop();
                if (current == null || !visited.Add(current))
                {
                    continue;
                }
                if (current is T match)
                {
                    found.Add(match);
                }
                foreach (var successor in current.Successors ?? Enumerable.Empty<PlanNode>())
                {
                    pending.Push(successor);
                }
            }
            return found;
        }
    }
}
