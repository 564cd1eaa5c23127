/*
 * Template root of a report tree. CreateContentNodes yields a single content ReportTreeRootNode
 * carrying the template's Children through AddChildRangeAsRef, independent of transformationCtx.
 */
using Newtonsoft.Json;
using Garvovex.Printing.Trees.Content;
using Garvovex.Printing.Trees.Template;

namespace Garvovex.Reporting.Reports.Tree.Template {
	public class ReportTreeRootNode : OfflineTemplateNode {
		/// <summary>
		/// The only constructor; it is public and also serves JSON deserialization.
		/// </summary>
		[JsonConstructor]
		public ReportTreeRootNode(System.Collections.Generic.IEnumerable<TemplateNode> children) : base(children) { }
		public override System.Collections.Generic.IEnumerable<ContentNode> CreateContentNodes(Garvovex.Printing.Trees.TcTransformationContext transformationCtx) {
			var reportTreeRootContentNode = new Content.ReportTreeRootNode();
			reportTreeRootContentNode.AddChildRangeAsRef(Children);
			return new ContentNode[] { reportTreeRootContentNode };
		}
	}
}
