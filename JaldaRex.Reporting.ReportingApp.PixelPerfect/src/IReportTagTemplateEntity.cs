/*
 * Tags bound to a template entity; the generic form re-declares TemplateEntity with the concrete
 * type T and hides the base member.
 */
namespace JaldaRex.Reporting.ReportingApp.PixelPerfect
{
    interface IReportTagTemplateEntity : IReportTag
    {
        JaldaRex.Reporting.Interfaces.ITemplateEntity TemplateEntity { get; }
    }

    interface IReportTagTemplateEntity<T> : IReportTagTemplateEntity
        where T : JaldaRex.Reporting.Interfaces.ITemplateEntity
    {
        new T TemplateEntity { get; }
    }
}
