/*
 * Replaces a table tag with an HTML rendering of its data table. The data is exported to a
 * Workbook, by BIFF if the table supports it and otherwise by CSV; with no export or an empty one,
 * nothing is written. When the template keeps source formats, HtmlConvertWorkbook renders the
 * workbook; otherwise a bare table of display strings is built from the first sheet. The
 * ShowHeader property, read from an optional property list, decides whether the first row appears.
 */
using System.Data;
using System.Text;
using JaldaRex.Reporting.Interfaces;
using JaldaRex.Reporting.ReportingApp.Html.BaseTags;
using JaldaRex.Reporting.ReportingApp.Html.Commons;
using Garvovex.Cells.Wrapper;

namespace JaldaRex.Reporting.ReportingApp.Html.Tags
{
    class HtmlTable : HtmlTag, ITagTemplateEntity
    {
        #region Fields

        /// <summary>
        /// Set in SetHtmlTagEntity only when the template entity offers an IPropertyValueList; null
        /// means the header is shown.
        /// </summary>
        private HtmlTableTagProperties _TableProperties = null;
        #endregion
        #region Methods

        internal ITemplateEntity GetTemplateEntity()
        {
            return this.HtmlTagEntity.TemplateEntity;
        }

        override protected void SetHtmlTagEntity(HtmlTagEntity Value)
        {
            // The base call comes first so that HtmlTagEntity is set before its template entity is
            // checked.
            base.SetHtmlTagEntity(Value);

            if (HtmlTagEntity.TemplateEntity.Is<IPropertyValueList>())
                _TableProperties = new HtmlTableTagProperties(this.HtmlTagEntity.TemplateEntity.As<IPropertyValueList>());
        }

        override protected void Produce()
        {
            bool KeepSourceFormats = (HtmlTagEntity.TemplateEntity.As<ITemplateTable>().KeepSourceFormats);
            // The header is hidden only when properties exist and ShowHeader is 0.
            bool showHeader = ((this.TableProperties == null) || (this.TableProperties.ShowHeader != 0));

            IDataTable tmpDataTable = this.HtmlTagEntity.TemplateEntity.As<ITemplateTable>().DataTable;
            if (tmpDataTable == null)
            {//No data table, do nothing
                return;
            }

            IExportToBiff ExportToBiff;
            IExportToCsv ExportToCsv;
            Workbook wb;
            IWrappedRange Cells;
            StringBuilder temphtmlbuilder;

            string ExportedBiff;

            ///Récupération des valeurs
            if (tmpDataTable.Supports<IExportToBiff>(out ExportToBiff))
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
                if (tmpDataTable.Supports<IExportToCsv>(out ExportToCsv))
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
                    wb = null;
                }
            }
            if (wb == null)
            {
                return;
            }

            temphtmlbuilder = new StringBuilder("");

                        if (wb != null)
                        {
                if (KeepSourceFormats == true)
                {
                    HtmlConvertWorkbook w = new HtmlConvertWorkbook();
                    temphtmlbuilder.Append(w.ConvertWorkbookToHTML(wb, -1, showHeader, ""));
                }
                else
                {
                    // Counts come from the last used row and column. Both must be positive, so an
                    // empty sheet writes an empty string.
                    int rowCount = wb.Worksheets[0].Cells.MaxDataRow + 1;
                    int colCount = wb.Worksheets[0].Cells.MaxDataColumn + 1;
                    if (rowCount > 0 && colCount > 0)
                    {
                        Cells = wb.Worksheets[0].Cells.CreateRange(0, 0, rowCount, colCount);
                        temphtmlbuilder.Append("<table>");
                        // Starting at row 1 drops the header: with 3 rows and showHeader false,
                        // rows 1 and 2 are written, each with colCount cells.
                        int i = showHeader ? 0 : 1;
                        for (int row = i;
                            row < rowCount;
                            row++)
                        {
                            temphtmlbuilder.Append("<tr>");

                                for (int k = 0; k < colCount; k++)
                                {
                                // Each display string passes through
                                // Constants.HTMLEscapeCarrigeReturn before being wrapped in a
                                // cell.
                                temphtmlbuilder.Append("<td>" + Constants.HTMLEscapeCarrigeReturn(Cells[row, k].DisplayStringValue) + "</td>");
                                }

                            temphtmlbuilder.Append("</tr>");
                        }
                        temphtmlbuilder.Append("</table>");
                    }
                }
            }

            WriteHtml(temphtmlbuilder.ToString());
        }



        override protected void PrepareOutput()
        {
            //do nothing
        }
        #endregion
        #region Properties

        HtmlTableTagProperties TableProperties
        {
            get { return _TableProperties; }
        }

        public ITemplateEntity TemplateEntity
        {
            get { return GetTemplateEntity(); }
        }
        #endregion
    }
}
