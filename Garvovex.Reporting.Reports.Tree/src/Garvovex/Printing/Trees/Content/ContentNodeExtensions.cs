using System;
using System.Collections.Generic;
using System.Linq;
using Garvovex.Printing.Trees.Template;
using Garvovex.Reporting.Reports.Tree.Content;

namespace Garvovex.Printing.Trees.Content
{
    /// <summary>
    /// Extension method utils for content tree node type operations
    /// </summary>
    public static class ContentNodeExtensions
    {
        /// <summary>
        /// Adds a range of children to a parent node
        /// </summary>
        /// <param name="this"></param>
        /// <param name="tnodes">Collection of Template nodes</param>
        /// <returns></returns>
        public static IEnumerable<TemplateNodeRef> AddChildRangeAsRef(this ContentNode @this, IEnumerable<TemplateNode> tnodes)
            => tnodes.Select(@this.AddChildAsRef).ToArray();

        /// <summary>
        /// Adds a range of children to a parent node
        /// </summary>
        /// <param name="this"></param>
        /// <param name="tnodes">Collection of Template nodes</param>
        /// <returns></returns>
        public static IEnumerable<TemplateNodeRef> AddChildRangeAsRef(this ContentNode @this, params TemplateNode[] tnodes)
            => @this.AddChildRangeAsRef((IEnumerable<TemplateNode>)tnodes);
        
        /// <summary>
        /// Gets closest parent node in tree of type OfficeReportNode
        /// </summary>
        /// <param name="this"></param>
        /// <returns></returns>
        public static OfficeReportNode GetOfficeReportNode(this ContentNode @this)
        {
            // Starts with the node itself, so an OfficeReportNode returns itself.
            ContentNode tmpNode = @this;

            // Walks up the parents until a match is found. Reaching the top without one yields
            // null.
            while (tmpNode != null && !(tmpNode is OfficeReportNode))
            {
                tmpNode = tmpNode.Parent;
            }

            return tmpNode as OfficeReportNode;
        }

        /// <summary>
        /// Gets closest parent node in tree of type BranchRootNode
        /// </summary>
        /// <param name="this"></param>
        /// <returns></returns>
        public static BranchRootNode GetBranchRootNode(this ContentNode @this)
        {
            // A BranchRootNode starting point returns itself.
            ContentNode tmpNode = @this;

            while (tmpNode != null && !(tmpNode is BranchRootNode))
            {
                tmpNode = tmpNode.Parent;
            }

            // Returns null when no ancestor is a branch root. FailReportBranch relies on that.
            return tmpNode as BranchRootNode;
        }

        /// <summary>
        /// Nulls content of given node branch and adds a report failure node as a child for that node.
        /// </summary>
        /// <param name="this">Node branch content of which is passed to other transformation engine</param>
        /// <param name="generationException">Exception ocurred during report generation</param>
        /// <remarks>
        /// Used at user side to deal with reports which have branches that failed during report generation
        /// </remarks>
        public static void FailReportBranch(this ContentNode @this, Exception generationException)
        {
            // Fails when no enclosing branch root exists, because there would be nothing to
            // replace.
            var branchRoot = @this.GetBranchRootNode();
            if (branchRoot == null)
                throw new Exception("Cannot find parent node for transformation tree branch");
            // The branch root must have a parent. A parentless branch root throws on RemoveChild.
            var branchParent = branchRoot.Parent;
            // Removes the whole branch, so content generated under it is dropped rather than kept
            // beside the failure node.
            branchParent.RemoveChild(branchRoot);
            // Keeps the branch's template node, so the failure can still be placed against its
            // template position.
            FailedReportNode failNode = new FailedReportNode(generationException) { TemplateNode = branchRoot.TemplateNode };
            branchParent.AddChild(failNode);
        }
    }
}
