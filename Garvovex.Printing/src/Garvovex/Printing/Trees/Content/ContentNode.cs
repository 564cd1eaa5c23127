using System.Collections.Generic;
using Garvovex.Printing.Filters;
using Garvovex.Printing.Trees.Template;

namespace Garvovex.Printing.Trees.Content
{
    /// <summary>
    /// Node of a content tree: the content made from TemplateNode under the filters of Filter.
    /// </summary>
    public partial class ContentNode : TreeNode<ContentNode>
    {
        public ContentNode(IEnumerable<ContentNode> children)
            : base(children)
        {
        }

        public TemplateNode TemplateNode { get; set; }

        public FilterSequence Filter { get; set; }

        /// <summary>
        /// Adds a placeholder child standing for templateNode, whose content is still to be made.
        /// </summary>
        public TemplateNodeRef AddChildAsRef(TemplateNode templateNode)
        {
            return (TemplateNodeRef)AddChild(new TemplateNodeRef(templateNode));
        }
    }
}
