namespace Garvovex.Reporting.Reports.Tree.Content
{
    /// <summary>
    /// Marks the content node of one step (one data row) of a cycle.
    /// </summary>
    public interface IContentStepNode : IContentNode
    {
    }
}
