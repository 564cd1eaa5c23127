/*
 * Content node whose template node is an object template node.
 */
using Garvovex.Reporting.Reports.Tree.Template;

namespace Garvovex.Reporting.Reports.Tree.Content
{
    public interface IContentObjectNode : IContentNode
    {
        new ITemplateObjectNode TemplateNode { get; }
    }
}
