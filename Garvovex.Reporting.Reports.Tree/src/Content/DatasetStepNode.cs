/*
 * Builds the content node for one row of a dataset. Initialize records the row index and the
 * connection string for the dataset's connection. It then attaches one field child for each
 * optional field that the response reports. Initialize is the only place this state is filled;
 * ConnectionString and RowIndex expose it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Garvovex.Printing.Trees.Content;
using Garvovex.Reporting.Engine.Messages.Responses;
using Garvovex.Reporting.Reports.Tree.Template;

namespace Garvovex.Reporting.Reports.Tree.Content {
	public class DatasetStepNode : CycleObjectItemNode<Template.DatasetNode, DatasetNodeResponse, DatasetNode, DatasetStepNode>, IContentObjectNode<Template.DatasetNode>, IContentStepNode {
		private string _connectionString;
		private int _rowIndex;
		[JsonConstructor]
		protected DatasetStepNode(IEnumerable<ContentNode> children) : base(children) { }
		public DatasetStepNode() : this(null) { }
		protected override void Initialize(Template.DatasetNode datasetNode, string[] fieldIds, Garvovex.Printing.Filters.FilterFieldValue[] fieldValues, int rowIndex, DatasetNodeResponse response, Garvovex.Printing.Trees.TcTransformationContext transformationCtx) {
			RowIndex = rowIndex;
			// Goes through GetConnectionString, so a missing configuration, a missing map or an
			// unknown ConnectionId gives null rather than an exception.
			ConnectionString = transformationCtx.Configuration.GetConnectionString(datasetNode.ConnectionId);

			// The position of each ObjectId in this array is the column index into every row of
			// OptionalFieldValues.
			var optionalDatasetFieldNodeObjectIds = response.OptionalDatasetFieldNodeObjects
				.Select(odfno => odfno.ObjectId).ToArray();
			// Only direct field children of this dataset's template count. A field whose ObjectId
			// is absent from the response gets index -1 and is dropped.
			var optionalDatasetFieldNodes = (from dfn in (datasetNode.HasChildren
					? datasetNode.Children.OfType<Template.DatasetFieldNode>()
					: Enumerable.Empty<Template.DatasetFieldNode>())
				where (dfn.TemplateParentId == datasetNode.TemplateId)
				select new {node = dfn, index = Array.IndexOf(optionalDatasetFieldNodeObjectIds, dfn.ObjectId)}).Where(dfni => dfni.index > -1);
			foreach (var datasetFieldNodeIndex in optionalDatasetFieldNodes) {
				var datasetFieldNode = datasetFieldNodeIndex.node
					.ApplyResponse(response.OptionalFieldValues[rowIndex][datasetFieldNodeIndex.index], transformationCtx);
				AddChild(datasetFieldNode);
			}
		}
		public string ConnectionString {
			get => _connectionString;
			set => _connectionString = value;
		}
		ITemplateObjectNode IContentObjectNode.TemplateNode => (ITemplateObjectNode)base.TemplateNode;

		public new Template.DatasetNode TemplateNode {
			get => (Template.DatasetNode)base.TemplateNode;
			set => base.TemplateNode = value;
		}
		ITemplateNode IContentNode.TemplateNode => TemplateNode;

		public int RowIndex {
			get => _rowIndex;
			private set => _rowIndex = value;
		}
	}
}
