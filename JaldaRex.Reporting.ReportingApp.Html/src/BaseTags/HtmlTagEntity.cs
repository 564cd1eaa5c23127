/*
 * Records a tag and where it sits: PositionRelative is its zero-based offset in the group's HTML,
 * PositionLength its character count.
 */
using JaldaRex.Reporting.ReportingApp.Html.BaseTags;

namespace JaldaRex.Reporting.ReportingApp.Html.BaseTags
{
    internal struct HtmlTagEntity
    {
        public Interfaces.ITemplateEntity TemplateEntity;
        public string Tag;
        public int PositionStartOriginal;
        public int PositionLength;
        public int PositionRelative;
    }
}
