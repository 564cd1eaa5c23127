/*
 * Record-level tag for a template cell. It registers itself with the tag store and binds the
 * output to the parent's data source under its data member. Its produced value is the first cell
 * of the first worksheet in a workbook exported by the data cell.
 */
using Aspose.Cells;
using DevExpress.XtraReports.UI;
using JaldaRex.Reporting.Interfaces;
using System.IO;

namespace JaldaRex.Reporting.ReportingApp.PixelPerfect
{
    internal class ReportTagCell : ReportTagRecordTemplateEntity<ITemplateCell>
    {
        public ReportTagCell(ReportTagStore tagStore, ReportTagRecordGroup parent, ITemplateCell templateImage, string dataMember)
            : base(parent, templateImage, dataMember, true)
        {
            // Runs after base construction, so the data source field already exists when the store
            // receives the tag.
            tagStore.AddTag(this);
        }

        protected override void PrepareOutput(XRControl outputControl, XRBinding outputBinding)
        {
            outputBinding.Assign(Parent.DataSource, DataMember);
        }

        protected override void PrepareOutput()
        {
        }

        /// <summary>
        /// The result stays an empty string when the data cell lacks IExportToBiff or the exported
        /// file does not exist. Otherwise it is the value at row 0, column 0.
        /// </summary>
        protected override void Produce(out object cache)
        {
            cache = "";

            if (!TemplateEntity.DataCell.UnknownIs<IExportToBiff>())
                return;

            var fileName = TemplateEntity.DataCell.UnknownAs<IExportToBiff>().ExportToBiff();

            if (!File.Exists(fileName))
                return;

            var book = new Workbook(fileName);
            var s = book.Worksheets[0];
            cache = s.Cells[0, 0].Value;

        }
    }
}
