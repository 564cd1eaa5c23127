/*
 * Content node for a custom dataset cycle. It links the custom dataset template node, its response
 * type and its per-row CustomDatasetStepNode items through the generic CycleNode pattern. When
 * built through CycleNode.New, it records only field ids and the template, because its Initialize
 * adds nothing.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Garvovex.Printing.Trees.Content;

using T_CycleNode = Garvovex.Reporting.Reports.Tree.Template.CustomDatasetNode;
using T_CycleNodeResponse = Garvovex.Reporting.Engine.Messages.Responses.CustomDatasetNodeResponse;
using T_ContentNode = Garvovex.Reporting.Reports.Tree.Content.CustomDatasetNode;
using T_ItemContentNode = Garvovex.Reporting.Reports.Tree.Content.CustomDatasetStepNode;

namespace Garvovex.Reporting.Reports.Tree.Content
{
    public class CustomDatasetNode : CycleNode<T_CycleNode, T_CycleNodeResponse, T_ContentNode, T_ItemContentNode>, IContentNode<Reports.Tree.Template.CustomDatasetNode>
    {
        /// <summary>
        /// Json.NET rebuilds the node through this constructor, with its children and field ids.
        /// </summary>
        [JsonConstructor]
        protected CustomDatasetNode(IEnumerable<ContentNode> children, string[] fieldIds) : base(children, fieldIds) { }

        /// <summary>
        /// The new() constraint that CycleNode.New relies on needs this public parameterless
        /// constructor.
        /// </summary>
        public CustomDatasetNode() : this(null, null) { }

        #region Node specific data
        protected override void Initialize(Reports.Tree.Template.CustomDatasetNode datasetNode, string[] fieldIds)
        {
        }
        public string ConnectionString { get; set; }
        #endregion Node specific data

        /// <summary>
        /// Node structure template
        /// </summary>
        public new Template.CustomDatasetNode TemplateNode { get => (Reports.Tree.Template.CustomDatasetNode)base.TemplateNode; set => base.TemplateNode = value; }

        Template.ITemplateNode IContentNode.TemplateNode => TemplateNode;
    }
}
