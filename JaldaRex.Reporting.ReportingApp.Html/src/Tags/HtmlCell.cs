/*
 * Fills a template cell tag by exporting the cell's data into a Workbook that the column base
 * class renders. It also fixes the rendering options: the header is always shown, HTML encoding is
 * always on, and source formats are kept as the template cell says. GetExportedWorkbook tries, in
 * order, a BIFF export from the cell itself, a CSV export from the cell, then BIFF and CSV exports
 * from the cell's DataCells collection. Only in that last fallback is the workbook cut down to the
 * cell's own row and the cell's Column reported through ColumnIndex; in every other case
 * ColumnIndex is 0.
 */
using JaldaRex.Reporting.Interfaces;
using JaldaRex.Reporting.ReportingApp.Html.BaseTags;
using Garvovex.Cells.Wrapper;

namespace JaldaRex.Reporting.ReportingApp.Html.Tags
{
    class HtmlCell : HtmlBaseColumn
    {
        override protected void PrepareOutput()
        {
            //Do nothing
        }
        override protected bool GetKeepSourceFormats()
        {

            return HtmlTagEntity.TemplateEntity.As<ITemplateCell>().KeepSourceFormats;
        }

        override protected bool GetShowHeader()
        {
            return true;
        }

        override protected bool GetHTMLEncode()
        {
            return true;
        }


        /// <summary>
        /// Returns null, with ColumnIndex 0, when there is no data cell, when no export interface
        /// is supported, or when the chosen export yields an empty string.
        /// </summary>
        override protected Workbook GetExportedWorkbook(out int ColumnIndex)
        {
            IDataCell tmpDataCell = this.HtmlTagEntity.TemplateEntity.As<ITemplateCell>().DataCell;
            if (tmpDataCell == null)
            {//No data cell, do nothing
                ColumnIndex = 0;
                return null;
            }

            ColumnIndex = 0;

            Workbook wb;
 IDataCells tmpIDataCells;
            IExportToBiff ExportToBiff;
            IExportToCsv ExportToCsv;

            string ExportedBiff;
            int rowCount;

            if (tmpDataCell.Supports<IExportToBiff>(out ExportToBiff))
            {
                wb = new Workbook();
                ExportedBiff = ExportToBiff.ExportToBiff();
                if (ExportedBiff != "")
                {
                    wb = new Workbook(ExportedBiff);
                    wb.Settings.Region = Aspose.Cells.CountryCode.Default;
                }
                else
                {
                    wb = null;
                }
            }
            else
            {
                if (tmpDataCell.Supports<IExportToCsv>(out ExportToCsv))
                {
                    wb = new Workbook();
                    ExportedBiff = ExportToCsv.ExportToCsv();
                    if (ExportedBiff != "")
                    {
                        // CSV text is imported with ';' as separator into the first sheet,
                        // starting at its top-left cell.
                        wb.Worksheets[0].Cells.ImportCSV(ExportedBiff, ";", true, 0, 0);
                    }
                    else
                    {
                        wb = null;
                    }
                }
                else
                {
                    // Fallback: export the whole DataCells collection and locate this cell inside
                    // it by its Row and Column.
                    tmpIDataCells = tmpDataCell.DataCells;
                    ColumnIndex = tmpDataCell.Column;
                    if (tmpIDataCells.Supports<IExportToBiff>(out ExportToBiff))
                    {
                        wb = new Workbook();
                        ExportedBiff = ExportToBiff.ExportToBiff();
                        if (ExportedBiff != "")
                        {
                            wb = new Workbook(ExportedBiff);
                        }
                        else
                        {
                            wb = null;
                        }
                    }
                    else
                    {
                        if (tmpIDataCells.Supports<IExportToCsv>(out ExportToCsv))
                        {
                            wb = new Workbook();
                            ExportedBiff = ExportToCsv.ExportToCsv();
                            if (ExportedBiff != "")
                            {
                                wb.Worksheets[0].Cells.ImportCSV(ExportedBiff, ";", true, 0, 0);
                            }
                            else
                            {
                                wb = null;
                            }
                        }
                        else
                        {
                            wb = null;
                        }
                    }
                    // Trims the export down to this cell's one row. Example: Row 3 in a sheet with
                    // rows 0 to 9 (rowCount 10). The first DeleteRows removes rows 0 to 2, which
                    // moves row 3 to row 0, and the second deletes everything from row 1 on,
                    // leaving only that row.
                    if (wb != null)
                    {
                        rowCount = wb.Worksheets[0].Cells.MaxDataRow + 1;
                        if (tmpDataCell.Row > 0)
                        {
                            wb.Worksheets[0].Cells.DeleteRows(0, tmpDataCell.Row, true);
                        }
                        wb.Worksheets[0].Cells.DeleteRows(1, rowCount, true);
                    }
                }
            }
            return wb;
        }
    }
}
