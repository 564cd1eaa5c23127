/*
 * A branch root whose content form is a single DynamicNamingNode content node that refers back to
 * this template and receives its children through AddChildRangeAsRef.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Garvovex.Printing.Trees;
using Garvovex.Printing.Trees.Content;
using Garvovex.Printing.Trees.Template;
using Garvovex.Reporting.Reports.Tree.Content;

namespace Garvovex.Reporting.Reports.Tree.Template
{
	public class DynamicNamingNode : BranchRootNode
	{
		[JsonConstructor]
		protected DynamicNamingNode(IEnumerable<TemplateNode> children)
			:base(children)
		{}

		public DynamicNamingNode()
			:this(null)
		{
		}

		public override IEnumerable<ContentNode> CreateContentNodes(TcTransformationContext transformationCtx)
		{
			var contentNode = new Content.DynamicNamingNode { TemplateNode = this };

			contentNode.AddChildRangeAsRef(Children);

			// Always one content node, however many children there are.
			return new Content.DynamicNamingNode[] { contentNode };
		}
	}
}
