using System.Collections.Generic;
using Newtonsoft.Json;
using Garvovex.Printing.Trees.Content;

namespace Garvovex.Reporting.Reports.Tree.Content
{
    /// <summary>
    /// Content node for node type templates
    /// </summary>
    /// <remarks>
    /// Node type content node can contain children of any type
    /// </remarks>
    public class ReportTreeRootNode : ContentNode
    {
        /// <summary>
        /// Json.NET uses this public constructor to restore children. The parameterless overload
        /// creates a node with no given children.
        /// </summary>
        [JsonConstructor]
        public ReportTreeRootNode(IEnumerable<ContentNode> children) : base(children) { }

        public ReportTreeRootNode() : base(null) { }
    }
}
