/*
 * Template node bound to an object, identified by its object id.
 */
namespace Garvovex.Reporting.Reports.Tree.Template
{
    public interface ITemplateObjectNode : ITemplateNode
    {
        string ObjectId { get; }
    }
}
