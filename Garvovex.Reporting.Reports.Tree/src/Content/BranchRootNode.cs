using System.Collections.Generic;
using Newtonsoft.Json;
using Garvovex.Printing.Trees.Content;

namespace Garvovex.Reporting.Reports.Tree.Content
{
    /// <summary>
    /// Dynamic naming root node for filtering applied before generation
    /// </summary>
    public class BranchRootNode : ContentNode
    {
        /// <summary>
        /// Only the child collection is passed to the base type. Subclasses such as
        /// DynamicNamingNode and RootCycleNode are the nodes found by GetBranchRootNode.
        /// </summary>
        public BranchRootNode(IEnumerable<ContentNode> children) : base(children)
        {

        }
    }
}
