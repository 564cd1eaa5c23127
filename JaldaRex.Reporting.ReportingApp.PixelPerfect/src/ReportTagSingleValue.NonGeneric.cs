/*
 * Non-generic single-value tag. It picks the data member, lets Optimize work on the template's
 * data value, and registers itself in the tag store. Both PrepareOutput overrides do nothing.
 */
using System.Linq;
using JaldaRex.Reporting.Interfaces;
using DevExpress.XtraReports.UI;
using JaldaRex.Reporting.ReportingApp.PixelPerfect.Support;
using Model = DevExpress.XtraReports.UI;

namespace JaldaRex.Reporting.ReportingApp.PixelPerfect
{
    internal class ReportTagSingleValue : ReportTagSingleValue<ITemplateSingleValue>
    {
        /// <summary>
        /// When the template's data value is an IDataTitle, only the last ID parsed from dataMember
        /// is passed as the data member; otherwise the whole string is used.
        /// </summary>
        public ReportTagSingleValue(ReportTagStore tagStore, ReportTagRecordGroup parent, ITemplateSingleValue templateSingleValue, string dataMember)
            : base(parent, templateSingleValue, (templateSingleValue != null && templateSingleValue.DataSingleValue.UnknownIs<IDataTitle>()) ? Utils.StringToIDs(dataMember).Last() : dataMember, true)
        {
            Optimize(templateSingleValue.DataSingleValue);
            tagStore.AddTag(this);
        }

        protected override void PrepareOutput()
        {
            return;
        }

        protected override void PrepareOutput(XRControl outputControl, XRBinding outputBinding)
        {
            return;
        }
    }

}
