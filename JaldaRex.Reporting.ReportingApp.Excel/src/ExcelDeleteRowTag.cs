/*
 * Marks a template row for deletion. It supplies no data (GetDataRange returns null), expands only
 * vertically, and keeps source formats. It delegates the actual work to the inherited range-copy
 * tag. Its ITag.PrepareOutput calls the base directly, because it needs no data entity.
 */
using JaldaRex.Reporting;
using JaldaRex.Reporting.Interfaces;
using JaldaRex.Reporting.ReportingApp.Excel.Commons;
using Garvovex.Cells.Wrapper;

namespace JaldaRex.Reporting.ReportingApp.Excel
{
    public class ExcelDeleteRowTag : ExcelRangeCopyTag, ITag
    {
        public ExcelDeleteRowTag(IWrappedWorksheet ws, ExcelSheetEntity ent) : base(ws, ent)
        {
        }

        protected override bool ExpandLaterally()
        {
            return false;
        }

        protected override bool ExpandVertically()
        {
            return true;
        }

        /// <summary>
        /// A null range means there is no content to paste.
        /// </summary>
        protected override IWrappedRange GetDataRange()
        {
            return null;
        }

        protected override bool KeepSourceFormats()
        {
            return true;
        }

        protected override bool KeepSourceNumericFormat()
        {
            return true;
        }

        protected override bool PasteOnAboveRow()
        {
            return false;
        }

        void ITag.PrepareOutput(IReportingFile Output)
        {
            base.PrepareOutput(Output);
        }

        void ITag.Produce()
        {
            Produce();
        }
    }
}
