using System.Collections.Generic;
using Newtonsoft.Json;
using Garvovex.Printing.Trees.Content;

namespace Garvovex.Reporting.Reports.Tree.Content
{
    /// <summary>
    /// Content node of in dynamic naming template
    /// </summary>
    public class DynamicNamingNode : BranchRootNode
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        [JsonConstructor]
        protected DynamicNamingNode(IEnumerable<ContentNode> children) : base(children) { }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public DynamicNamingNode() : this(null) { }

        /// <summary>
        /// Typed view of the base template node. The cast throws if the stored template node is not
        /// a BranchRootNode.
        /// </summary>
        public new Template.BranchRootNode TemplateNode { get => (Reports.Tree.Template.BranchRootNode)base.TemplateNode; set => base.TemplateNode = value; }
    }
}
