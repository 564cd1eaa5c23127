using Garvovex.Printing.Trees.Content;
using Garvovex.Reporting.Reports.Tree.Content;

namespace Engine.Reporting.Legacy.DataAdapters
{
    internal static class ContentNodeLevelExtensions
    {
        /// <summary>
        /// True when no ancestor of the node is a step of a dataset, i.e. the node is not repeated
        /// by any enclosing dataset.
        /// </summary>
        public static bool IsInRootLevel(this ContentNode @this)
        {
            for (var parent = @this.Parent; parent != null; parent = parent.Parent)
            {
                if (parent is IContentStepNode)
                    return false;
            }
            return true;
        }
    }
}
