using Newtonsoft.Json;
using Garvovex.Printing.Trees.Content;
using Template = Garvovex.Reporting.Reports.Tree.Template;

namespace Garvovex.Reporting.Reports.Tree.Content
{
    /// <summary>
    /// Leaf node based object content node
    /// </summary>
    /// <typeparam name="TTemplateNode"></typeparam>
    public class ContentObjectLeafNode<TTemplateNode> : ContentLeafNode<TTemplateNode>, IContentObjectNode<TTemplateNode>
        where TTemplateNode : Garvovex.Printing.Trees.Template.TemplateNode, Template.ITemplateObjectNode
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="templateNode">Node structure template</param>
        public ContentObjectLeafNode(TTemplateNode templateNode) : base(templateNode) { }

        /// <summary>
        /// Template node. Explicitly a generic type.
        /// </summary>
        Template.ITemplateObjectNode IContentObjectNode.TemplateNode => (Template.ITemplateObjectNode)TemplateNode;
    }
}
