/*
 * Builds the content for one row of a custom dataset response. Initialize is reached through
 * CycleItemNode.New and stores the row index. It then resolves the connection string from the
 * transformation configuration and adds one child for each template field that the response
 * returned an optional value for.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Garvovex.Printing.Filters;
using Garvovex.Printing.Trees;
using Garvovex.Printing.Trees.Content;
using Template = Garvovex.Reporting.Reports.Tree.Template;
using Garvovex.Reporting.Engine.Messages.Responses;
using System.Linq;
using System;

namespace Garvovex.Reporting.Reports.Tree.Content
{
    public class CustomDatasetStepNode : CycleItemNode<Template.CustomDatasetNode, CustomDatasetNodeResponse, CustomDatasetNode, CustomDatasetStepNode>,
        IContentStepNode, IContentNode<Template.CustomDatasetNode>
    {
        [JsonConstructor]
        protected CustomDatasetStepNode(IEnumerable<ContentNode> children) : base(children)
        {
        }

        public CustomDatasetStepNode() : this(null)
        {
        }

        protected override void Initialize(Template.CustomDatasetNode datasetNode, string[] fieldIds, FilterFieldValue[] fieldValues, int rowIndex, CustomDatasetNodeResponse response, TcTransformationContext transformationCtx)
        {
            RowIndex = rowIndex;
            ConnectionString = TcTransformationConfigHelper.GetConnectionString(transformationCtx.Configuration, datasetNode.ConnectionId);

            // A template without children has no fields to emit, so the step node ends up with no
            // children.
            IEnumerable<Template.DatasetFieldNode> fieldTns = datasetNode.HasChildren ? datasetNode.Children.OfType<Template.DatasetFieldNode>() : Enumerable.Empty<Template.DatasetFieldNode>();
            // Only fields whose parent is this dataset template count, and only those listed in
            // the response's optional field ids. Children follow template order, not response
            // order.
            fieldTns = fieldTns.Where(dfn => dfn.TemplateParentId == datasetNode.TemplateId && response.OptionalFieldIds.Contains(dfn.ObjectId));

            foreach (var fieldTn in fieldTns)
            {
                // OptionalFieldValues is indexed first by row and then by position in
                // OptionalFieldIds. With ids ["a","b"], row 2 and field "b", the value is
                // OptionalFieldValues[2][1]. A duplicate id resolves to its first position.
                var optionalIndex = Array.IndexOf(response.OptionalFieldIds, fieldTn.ObjectId);
                var node = fieldTn.ApplyResponse(response.OptionalFieldValues[rowIndex][optionalIndex], transformationCtx);
                AddChild(node);
            }
        }

        #region Node specific fields
        public string ConnectionString { get; set; }
        Template.ITemplateNode IContentNode.TemplateNode => TemplateNode;

        /// <summary>
        /// Node structure template
        /// </summary>
        public new Template.CustomDatasetNode TemplateNode { get => (Reports.Tree.Template.CustomDatasetNode)base.TemplateNode; set => base.TemplateNode = value; }

        /// <summary>
        /// Row index.
        /// </summary>
        public int RowIndex { get; private set; }
        #endregion Node specific fields
    }
}
