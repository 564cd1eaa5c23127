using System.Collections.Generic;
using Garvovex.Printing.Filters;
using Garvovex.Printing.Trees.Content;
using Garvovex.Reporting.Engine.Messages.Responses;
using Newtonsoft.Json;

namespace Garvovex.Reporting.Reports.Tree.Content
{
    /// <summary>
    /// Base for a content node that expands a cycle template node. TContentNode is the concrete
    /// subtype itself and TItemContentNode is the per-row step node type, so New can build either
    /// one without reflection.
    /// </summary>
    public abstract class CycleNode<TTemplateNode, TResponse, TContentNode, TItemContentNode> : ContentNode
    where TTemplateNode : Template.CycleNode<TTemplateNode, TResponse, TContentNode, TItemContentNode>
    where TResponse : CycleNodeResponse
    where TContentNode : CycleNode<TTemplateNode, TResponse, TContentNode, TItemContentNode>, new()
    where TItemContentNode : CycleItemNode<TTemplateNode, TResponse, TContentNode, TItemContentNode>, new()
    {
        /// <summary>
        /// This is set in two places: by the constructor during JSON deserialization, and by New
        /// when the node is built from a template.
        /// </summary>
        private string[] _fieldIds;

        /// <summary>
        /// Initializes extra content node properties
        /// </summary>
        /// <param name="templateNode"></param>
        /// <param name="fieldIds"></param>
        protected abstract void Initialize(TTemplateNode templateNode, string[] fieldIds);

        protected CycleNode(IEnumerable<ContentNode> children, string[] fieldIds) : base(children)
        {
            _fieldIds = fieldIds;
        }

        /// <summary>
        /// Builds a node through the parameterless constructor, which passes null field ids. It
        /// then assigns the field ids and the template node before Initialize runs, so subclass
        /// initialization already sees them.
        /// </summary>
        public static TContentNode New(TTemplateNode templateNode, string[] fieldIds)
        {
            var newNode = new TContentNode();
            newNode._fieldIds = fieldIds;
            newNode.TemplateNode = templateNode;
            newNode.Initialize(templateNode, fieldIds);

            return newNode;
        }
        /// <summary>
        /// Selected fields of content node
        /// </summary>
        public string[] FieldIds
        {
            get { return _fieldIds; }
        }
        /// <summary>
        /// Narrows the filter to internal access on cycle nodes, so only this assembly can assign
        /// it.
        /// </summary>
        internal new FilterSequence Filter { get => base.Filter; set => base.Filter = value; }
    }
}
