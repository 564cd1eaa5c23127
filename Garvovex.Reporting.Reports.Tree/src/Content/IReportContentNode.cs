/*
 * Content node whose template node can be both read and replaced.
 */
using Garvovex.Printing.Trees.Template;

namespace Garvovex.Reporting.Reports.Tree.Content
{
    public interface IReportContentNode
    {
        TemplateNode TemplateNode { get; set; }
    }
}
