/*
 * Template node that becomes exactly one content ReportContainerNode on transformation. The
 * template's Children are attached with AddChildRangeAsRef, and transformationCtx is not used.
 */
using Newtonsoft.Json;
using Garvovex.Printing.Trees.Content;
using Garvovex.Printing.Trees.Template;

namespace Garvovex.Reporting.Reports.Tree.Template {
	public class ReportContainerNode : OfflineTemplateNode {
		[JsonConstructor]
		protected ReportContainerNode(System.Collections.Generic.IEnumerable<TemplateNode> children) : base(children) { }
		/// <summary>
		/// Passes null children to the JSON constructor.
		/// </summary>
		public ReportContainerNode() : this(null) { }
		public override System.Collections.Generic.IEnumerable<ContentNode> CreateContentNodes(Garvovex.Printing.Trees.TcTransformationContext transformationCtx) {
			var reportContainerContentNode = new Content.ReportContainerNode();
			reportContainerContentNode.AddChildRangeAsRef(Children);
			return new ContentNode[] { reportContainerContentNode };
		}
	}
}
