using System.Collections.Generic;
using Newtonsoft.Json;
using Garvovex.Printing.Trees.Content;

namespace Garvovex.Reporting.Reports.Tree.Content
{
    /// <summary>
    /// Dynamic naming root node for filtering applied before generation
    /// </summary>
    public class ReportContainerNode : ContentNode
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        [JsonConstructor]
        protected ReportContainerNode(IEnumerable<ContentNode> children) : base(children) { }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ReportContainerNode() : this(null) { }


        /// <summary>
        /// The cast throws InvalidCastException when the stored template node is of a different
        /// type.
        /// </summary>
        public new Template.BranchRootNode TemplateNode { get => (Reports.Tree.Template.BranchRootNode)base.TemplateNode; set => base.TemplateNode = value; }
    }
}
