namespace Garvovex.Reporting.Reports.Tree.Template
{
    /// <summary>
    /// Settings type is covariant, and this adds the untyped object-node interface.
    /// </summary>
    public interface ITemplateObjectNode<out TOfficeTemplateNodeSettings>
        : ITemplateNode<TOfficeTemplateNodeSettings>, ITemplateObjectNode
        where TOfficeTemplateNodeSettings : TemplateNodeSettings, new()
    {
    }
}
