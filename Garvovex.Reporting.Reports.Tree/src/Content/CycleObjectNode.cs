/*
 * Counterpart of CycleObjectItemNode for the cycle container. It restricts CycleNode to
 * object-based template nodes and object item types, with no state of its own. DatasetNode builds
 * on it, while CustomDatasetNode uses CycleNode directly.
 */
using System.Collections.Generic;
using Garvovex.Printing.Trees.Content;
using Garvovex.Reporting.Engine.Messages.Responses;

namespace Garvovex.Reporting.Reports.Tree.Content
{
    /// <summary>
    /// Cycle content node based on an object template node
    /// </summary>
    public abstract class CycleObjectNode<TTemplateNode, TResponse, TContentNode, TItemContentNode> : CycleNode<TTemplateNode, TResponse, TContentNode, TItemContentNode>
    where TTemplateNode : Template.CycleObjectNode<TTemplateNode, TResponse, TContentNode, TItemContentNode>
    where TResponse : CycleNodeResponse
    where TContentNode : CycleObjectNode<TTemplateNode, TResponse, TContentNode, TItemContentNode>, new()
    where TItemContentNode : CycleObjectItemNode<TTemplateNode, TResponse, TContentNode, TItemContentNode>, new()
    {
        /// <summary>
        /// CycleNode stores the field ids here, and CycleNode.New assigns them again after
        /// construction.
        /// </summary>
        protected CycleObjectNode(IEnumerable<ContentNode> children, string[] fieldIds) : base(children, fieldIds)
        {
        }
    }
}
