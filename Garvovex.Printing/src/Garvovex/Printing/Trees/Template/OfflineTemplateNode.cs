using System.Collections.Generic;
using Garvovex.Printing.Trees.Content;

namespace Garvovex.Printing.Trees.Template
{
    /// <summary>
    /// Template node that needs no engine request: it only structures the tree.
    /// </summary>
    public abstract partial class OfflineTemplateNode : TemplateNode
    {
        protected OfflineTemplateNode(IEnumerable<TemplateNode> children)
            : base(children)
        {
        }

        /// <summary>
        /// The content made for this node. By default one content node for this template node, with
        /// a placeholder for each template child, whose content is made next.
        /// </summary>
        public virtual IEnumerable<ContentNode> CreateContentNodes(TcTransformationContext transformationCtx)
        {
            var contentNode = new ContentNode(null) { TemplateNode = this };
            foreach (var child in Children)
                contentNode.AddChildAsRef(child);
            return new[] { contentNode };
        }
    }
}
