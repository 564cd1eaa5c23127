using Newtonsoft.Json;
using Garvovex.Printing.Trees.Content;
using Template = Garvovex.Reporting.Reports.Tree.Template;

namespace Garvovex.Reporting.Reports.Tree.Content
{
    /// <summary>
    /// Base class for a leaf node for the content tree.
    /// </summary>
    /// <typeparam name="TTemplateNode">Type of the template node used</typeparam>
    public class ContentLeafNode<TTemplateNode> : ContentNode, IContentNode<TTemplateNode>
        where TTemplateNode : Garvovex.Printing.Trees.Template.TemplateNode, Template.ITemplateNode
    {
        /// <summary>
        /// Conection string the node uses
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// Node in template tree customization of which build up the content node
        /// </summary>
        public new TTemplateNode TemplateNode { get => (TTemplateNode)base.TemplateNode; set => base.TemplateNode = value; }

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="templateNode">Node structure template</param>
        public ContentLeafNode(TTemplateNode templateNode) : base(null)
        {
            // Goes through the typed property, which stores the value in the base TemplateNode.
            this.TemplateNode = templateNode;
        }

        /// <summary>
        /// Template node. Explicitly a generic type.
        /// </summary>
        Template.ITemplateNode IContentNode.TemplateNode => (Template.ITemplateNode)TemplateNode;
    }
}
