/*
 * Joins the typed and object content node contracts, so one TemplateNode property returns the
 * concrete object template type.
 */
using Garvovex.Printing.Trees.Template;
using Garvovex.Reporting.Reports.Tree.Template;

namespace Garvovex.Reporting.Reports.Tree.Content
{
    public interface IContentObjectNode<out TTemplateNode>
        : IContentNode<TTemplateNode>, IContentObjectNode
        where TTemplateNode : TemplateNode, ITemplateObjectNode
    {
        new TTemplateNode TemplateNode { get; }
    }
}
