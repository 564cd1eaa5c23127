/*
 * Reads one data cell's value from an exported BIFF or CSV file into a temporary workbook and
 * returns it as a 1x1 range, which the inherited range-copy tag works from. PrepareOutput must run
 * first: it resolves the template cell into FCell, then clears FInited when no cell was found.
 * GetDataRange first tries an export offered by the cell itself. Otherwise it exports the cell's
 * container and picks the cell there by its Row and Column.
 */
using System.IO;
using JaldaRex.Reporting;
using JaldaRex.Reporting.Interfaces;
using JaldaRex.Reporting.ReportingApp.Excel.Commons;
using Garvovex.Cells.Wrapper;

namespace JaldaRex.Reporting.ReportingApp.Excel
{
    public class ExcelCellTag : ExcelRangeCopyTag, ITag
    {
        /// <summary>
        /// Set by PrepareOutput; null when the template entity is not a template cell.
        /// </summary>
        private IDataCell FCell;

        
        public ExcelCellTag(IWrappedWorksheet ws, ExcelSheetEntity ent)
            : base(ws, ent)
        {
        }

        void ITag.PrepareOutput(IReportingFile Output)
        {
            PrepareOutput(Output);
        }

        void ITag.Produce()
        {
            Produce();
        }
        

        protected override void PrepareOutput(IReportingFile Output)
        {
            if (SheetEntity.TemplateEntity.UnknownSupports<ITemplateCell>(out ITemplateCell ent))
            {
                this.FCell = ent.DataCell;
            }
            else
            {
                this.FCell = null;
            }
            // Base setup runs first so its own FInited result can then be narrowed. A missing cell
            // turns output off even when the base succeeded.
            base.PrepareOutput(Output);
            this.FInited = (this.FInited && (this.FCell != null));
        }

        protected override IWrappedRange GetDataRange()
        {
            IWrappedRange range = null;

            // These stay 0 when the export comes from the cell itself, so the range is taken at
            // A1. Only the container export uses the cell's own position.
            int rowIndex = 0;
            int colIndex = 0;

            string csvOrBiff;
            if (this.FCell.UnknownSupports<IExportToBiff>(out IExportToBiff iBiff))
            {
                csvOrBiff = iBiff.ExportToBiff();
            }
            else if (this.FCell.UnknownSupports<IExportToCsv>(out IExportToCsv iCsv))
            {
                csvOrBiff = iCsv.ExportToCsv();
            }
            else
            {
                // Fallback: export the whole cell collection and locate the cell inside it.
                IDataCells cells = this.FCell.DataCells;
                rowIndex = this.FCell.Row;
                colIndex = this.FCell.Column;
                if (cells.UnknownSupports<IExportToBiff>(out iBiff))
                {
                    csvOrBiff = iBiff.ExportToBiff();
                }
                else if (cells.UnknownSupports<IExportToCsv>(out iCsv))
                {
                    csvOrBiff = iCsv.ExportToCsv();
                }
                else
                {
                    return null;
                }
            }
            // A missing file yields no range, not an exception from the workbook load.
            if (!File.Exists(csvOrBiff))
            {
                return null;
            }
            Workbook workbook;
            // A matched BIFF export is loaded directly. Otherwise the file is read as
            // ';'-separated CSV into the first sheet from A1, with numeric text converted.
            if (iBiff != null)
            {
                workbook = new Workbook(csvOrBiff);
            }
            else
            {
                workbook = new Workbook();
                workbook.Worksheets[0].Cells.ImportCSV(csvOrBiff,";", true, 0, 0);
            }
            if (workbook != null)
            {
                // Wrapping is applied to every cell of the first sheet, not just the returned
                // range.
                range = workbook.Worksheets[0].Cells.CreateRange(rowIndex, colIndex, 1, 1);
                var style = workbook.CreateStyle();
                style.IsTextWrapped = true;
                StyleFlag flag = new StyleFlag() { WrapText = true };
                workbook.Worksheets[0].Cells.ApplyStyle(style, flag);
            }
            return range;
        }

        protected override bool PasteOnAboveRow()
        {
            return false;
        }

        protected override bool KeepSourceFormats()
        {
            // Both format settings read from the template cell, so the entity is assumed to be one
            // here.
            return SheetEntity.TemplateEntity.UnknownAs<ITemplateCell>().KeepSourceFormats;
        }

        protected override bool KeepSourceNumericFormat()
        {
            return !string.IsNullOrEmpty(SheetEntity.TemplateEntity.UnknownAs<ITemplateCell>().Format);
        }

        protected override bool LookForListObject()
        {
            return false;
        }
    }
}
