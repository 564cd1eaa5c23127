/*
 * Object template node that also records the id of its template parent.
 */
namespace Garvovex.Reporting.Reports.Tree.Template
{
    public interface ITemplateContainedNode : ITemplateObjectNode, ITemplateNode
    {
        string TemplateParentId { get; }
    }
}
