/*
 * Generic base for a content node that stands for one row of a cycle response. The four type
 * parameters bind the template node, response, cycle container and item types to each other. The
 * new() constraint lets New create the concrete item type and fill the shared state, and then the
 * subclass's Initialize adds the row-specific data.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Garvovex.Printing.Filters;
using Garvovex.Printing.Trees;
using Garvovex.Printing.Trees.Content;
using Garvovex.Printing.Trees.Template;
using Garvovex.Reporting.Engine.Messages.Responses;

namespace Garvovex.Reporting.Reports.Tree.Content
{
    public abstract class CycleItemNode<TTemplateNode, TResponse, TContentNode, TItemContentNode> : ContentNode
    where TTemplateNode : Template.CycleNode<TTemplateNode, TResponse, TContentNode, TItemContentNode>
    where TResponse : CycleNodeResponse
    where TContentNode : CycleNode<TTemplateNode, TResponse, TContentNode, TItemContentNode>, new()
    where TItemContentNode : CycleItemNode<TTemplateNode, TResponse, TContentNode, TItemContentNode>, new()
    {
        private string[] _fieldIds;
        private FilterFieldValue[] _values;

        /// <summary>
        /// Initializes extra content node properties
        /// </summary>
        /// <param name="templateNode"></param>
        /// <param name="fieldIds"></param>
        /// <param name="fieldValues"></param>
        /// <param name="rowIndex"></param>
        /// <param name="response"></param>
        /// <param name="transformationCtx"></param>
        protected abstract void Initialize(TTemplateNode templateNode, string[] fieldIds, FilterFieldValue[] fieldValues, int rowIndex, TResponse response, TcTransformationContext transformationCtx);

        /// <summary>
        /// CustomDatasetStepNode passes its Json.NET children, or null, through here.
        /// </summary>
        protected CycleItemNode(IEnumerable<ContentNode> children) : base(children)
        {
        }

        /// <summary>
        /// Sets node specific fields after response is recieved
        /// </summary>
        /// <param name="fieldValues"></param>
        /// <param name="fieldIds"></param>
        /// <param name="response"></param>
        /// <param name="transformationCtx"></param>
        /// <returns></returns>
        public static TItemContentNode New(TTemplateNode templateNode, FilterSequence cycleItemFilter, string[] fieldIds, FilterFieldValue[] fieldValues, int rowIndex, TResponse response, TcTransformationContext transformationCtx)
        {
            // Filter and TemplateNode are set in the initializer, before Initialize runs, so
            // subclass code such as CustomDatasetStepNode.Initialize can already read
            // TemplateNode.
            var cni = new TItemContentNode()
            {
                _fieldIds = fieldIds,
                _values = fieldValues,
                Filter = cycleItemFilter,
                TemplateNode = templateNode
            };

            // Row-specific work, such as adding field child nodes, happens here. Any exception it
            // throws leaves New without returning a node.
            cni.Initialize(templateNode, fieldIds, fieldValues, rowIndex, response, transformationCtx);

            return cni;
        }
    }
}
