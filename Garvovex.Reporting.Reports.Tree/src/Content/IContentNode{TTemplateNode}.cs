/*
 * Narrows the content node's template node to a concrete type, hiding the base property through
 * new.
 */
using Garvovex.Printing.Trees.Template;
using Garvovex.Reporting.Reports.Tree.Template;

namespace Garvovex.Reporting.Reports.Tree.Content
{
    public interface IContentNode<out TTemplateNode>
        : IContentNode
        where TTemplateNode : TemplateNode, ITemplateNode
    {
        new TTemplateNode TemplateNode { get; }
    }
}
