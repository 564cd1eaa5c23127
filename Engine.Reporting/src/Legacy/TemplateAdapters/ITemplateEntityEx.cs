/*
 * Extends a template entity with its office report and its data as an untyped object.
 */
using JaldaRex.Reporting.Interfaces;

namespace Engine.Reporting.Legacy.TemplateAdapters
{
    internal interface ITemplateEntityEx : ITemplateEntity
    {
        OfficeReport OfficeReport { get; }
        object GetDataI();
    }
}
