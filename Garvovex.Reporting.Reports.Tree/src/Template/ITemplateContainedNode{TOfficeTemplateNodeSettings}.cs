namespace Garvovex.Reporting.Reports.Tree.Template
{
    /// <summary>
    /// Settings type is covariant, and this adds the contained-node marker.
    /// </summary>
    public interface ITemplateContainedNode<out TOfficeTemplateNodeSettings>
        : ITemplateObjectNode<TOfficeTemplateNodeSettings>, ITemplateContainedNode
        where TOfficeTemplateNodeSettings : TemplateNodeSettings, new()
    {
    }
}
