using System.Collections.Generic;
using Newtonsoft.Json;
using Garvovex.Printing.Trees.Content;

namespace Garvovex.Reporting.Reports.Tree.Content
{
    /// <summary>
    /// Dynamic naming root node for filtering applied before generation
    /// </summary>
    public class RootCycleNode : BranchRootNode
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        [JsonConstructor]
        protected RootCycleNode(IEnumerable<ContentNode> children) : base(children) { }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public RootCycleNode() : this(null) { }

        /// <summary>
        /// The values are assigned from outside this class. Nothing here ties them to
        /// ConnectionStrings by position.
        /// </summary>
        public string[] FieldNames { get; set; }

        public string[] ConnectionStrings { get; set; }

        /// <summary>
        /// Typed view of the base template node. The cast fails if a different template type was
        /// stored.
        /// </summary>
        public new Template.BranchRootNode TemplateNode { get => (Reports.Tree.Template.BranchRootNode)base.TemplateNode; set => base.TemplateNode = value; }
    }
}
