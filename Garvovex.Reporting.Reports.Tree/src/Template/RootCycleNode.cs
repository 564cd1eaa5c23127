/*
 * A branch root carrying dataset field names and connection strings, which it turns into exactly
 * one content node along with its children.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Garvovex.Printing.Trees;
using Garvovex.Printing.Trees.Content;
using Garvovex.Printing.Trees.Template;
using Garvovex.Reporting.Reports.Tree.Content;
using RootCycleNodeS = Garvovex.Reporting.Reports.Tree.Content.RootCycleNode;

namespace Garvovex.Reporting.Reports.Tree.Template
{
	public class RootCycleNode : BranchRootNode
	{
		[JsonConstructor]
		protected RootCycleNode(IEnumerable<TemplateNode> children)
			:base(children)
		{}

		public RootCycleNode()
			:this(null)
		{}

		public override IEnumerable<ContentNode> CreateContentNodes(TcTransformationContext transformationCtx)
		{
			// FieldNames and ConnectionStrings are passed on as array references, and both are
			// null unless set.
			var contentNode = new RootCycleNodeS {FieldNames = FieldNames, ConnectionStrings = ConnectionStrings, TemplateNode = this};

			contentNode.AddChildRangeAsRef(Children);

			return new RootCycleNodeS[] { contentNode };
		}

		#region Dataset

		/// <summary>
		/// These are read only when content nodes are created, so values must be assigned before
		/// CreateContentNodes runs to reach the content node.
		/// </summary>
		private string[] _fieldNames;
		public string[] FieldNames { get { return _fieldNames; } set { _fieldNames = value; } }
		private string[] _connectionStrings;
		public string[] ConnectionStrings { get { return _connectionStrings; } set { _connectionStrings = value; } }

		#endregion Dataset
	}
}
