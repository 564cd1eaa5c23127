/*
 * Content node for a dataset cycle, built on the object-node cycle base and paired with
 * DatasetStepNode items and DatasetNodeResponse. Unlike CustomDatasetNode, it also exposes its
 * template as an object node.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Garvovex.Printing.Trees.Content;

using T_CycleNode = Garvovex.Reporting.Reports.Tree.Template.DatasetNode;
using T_CycleNodeResponse = Garvovex.Reporting.Engine.Messages.Responses.DatasetNodeResponse;
using T_ContentNode = Garvovex.Reporting.Reports.Tree.Content.DatasetNode;
using T_ItemContentNode = Garvovex.Reporting.Reports.Tree.Content.DatasetStepNode;

namespace Garvovex.Reporting.Reports.Tree.Content
{
    public class DatasetNode : CycleObjectNode<T_CycleNode, T_CycleNodeResponse, T_ContentNode, T_ItemContentNode>, IContentObjectNode<Template.DatasetNode>
    {
        /// <summary>
        /// Json.NET rebuilds the node through this constructor, with its children and field ids.
        /// </summary>
        [JsonConstructor]
        protected DatasetNode(IEnumerable<ContentNode> children, string[] fieldIds) : base(children, fieldIds)
        {

        }

        /// <summary>
        /// Needed by the new() constraint that CycleNode.New uses to create the node.
        /// </summary>
        public DatasetNode() : this(null, null) { }

        #region Node specific data
        /// <summary>
        /// This is empty, so CycleNode.New sets only the field ids and the template node.
        /// </summary>
        protected override void Initialize(Template.DatasetNode datasetNode, string[] fieldIds)
        {
        }
        public string ConnectionString { get; set; }
        #endregion Node specific data

        /// <summary>
        /// Node structure template
        /// </summary>
        public new Template.DatasetNode TemplateNode { get => (Template.DatasetNode)base.TemplateNode; set => base.TemplateNode = value; }

        /// <summary>
        /// Both interface views return the same typed template node.
        /// </summary>
        Template.ITemplateObjectNode IContentObjectNode.TemplateNode => TemplateNode;
        Template.ITemplateNode IContentNode.TemplateNode => TemplateNode;
    }
}
