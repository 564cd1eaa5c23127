/*
 * Fills a template column tag by exporting the column's data into a Workbook for the column base
 * class to render, and supplies the options that rendering reads from the tag's property list.
 * GetExportedWorkbook tries a BIFF export from the column, then a CSV export, and only then
 * exports the column's whole DataTable, reporting the column's Index through ColumnIndex.
 * SetHtmlTagEntity builds _ColumnProperties when the template entity offers a property list; while
 * it stays null, header and HTML encoding both default to on.
 */
using System;
using System.Data;
using JaldaRex.Reporting.Interfaces;
using JaldaRex.Reporting.ReportingApp.Html.BaseTags;
using Garvovex.Cells.Wrapper;

namespace JaldaRex.Reporting.ReportingApp.Html.Tags
{
    class HtmlColumn : HtmlBaseColumn, ITagTemplateEntity
    {
        #region Fields

        /// <summary>
        /// Null until SetHtmlTagEntity finds an IPropertyValueList on the template entity; the
        /// getters below treat null as the default settings.
        /// </summary>
        HtmlColumnTagProperties _ColumnProperties = null;
        #endregion
        #region Methods


        override protected void Produce()
        {
            base.Produce();
        }

        override protected void PrepareOutput()
        {
            //Do nothing
        }

        override protected bool GetKeepSourceFormats()
        {

            return HtmlTagEntity.TemplateEntity.As<ITemplateColumn>().KeepSourceFormats;
        }

        override protected bool GetShowHeader()
        {
            // The header is hidden only when properties exist and ShowHeader is 0; any other
            // value, or no properties, shows it.
            return ((_ColumnProperties == null) || (_ColumnProperties.ShowHeader != 0));
        }

        override protected bool GetHTMLEncode()
        {
            // Encoding is off only when source formats are not kept and the properties set
            // HtmlEncode to false.
            return GetKeepSourceFormats() || ((_ColumnProperties == null) || (_ColumnProperties.HtmlEncode == true));
        }

        /// <summary>
        /// Returns null with ColumnIndex 0 when there is no data column, no supported export, or an
        /// empty export.
        /// </summary>
        override protected Workbook GetExportedWorkbook(out int ColumnIndex)
        {
            Workbook wb;

            IDataColumn tmpDataColumn = this.HtmlTagEntity.TemplateEntity.As<ITemplateColumn>().DataColumn;
            if (tmpDataColumn == null)
            {//No data column, do nothing
                ColumnIndex = 0;
                return null;
            }

            ColumnIndex = 0;

            IExportToBiff ExportToBiff;
            IExportToCsv ExportToCsv;

            string ExportedBiff;

            if (tmpDataColumn.Supports<IExportToBiff>(out ExportToBiff))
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
                if (tmpDataColumn.Supports<IExportToCsv>(out ExportToCsv))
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
                    // Fallback: the whole table is exported and ColumnIndex tells which of its
                    // columns belongs to this tag; the direct column exports above leave it at 0.
                    IDataTable tmpDataTable = tmpDataColumn.DataTable;
                    ColumnIndex = tmpDataColumn.Index;

                    if (tmpDataTable.Is<IExportToBiff>())
                    {
                        
                         ExportToBiff = tmpDataTable.As<IExportToBiff>();
                    wb = new Workbook();
                    ExportedBiff = ExportToBiff.ExportToBiff();
                    // This branch checks for both null and an empty string before building the workbook.
                    if (!string.IsNullOrEmpty(ExportedBiff))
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
                        if (tmpDataTable.Is<IExportToCsv>())
                        {
                            ExportToCsv = tmpDataTable.As<IExportToCsv>();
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
                }
            }

            return wb;
        }

        override protected void SetHtmlTagEntity(HtmlTagEntity Value)
        {
            // The base call must come first so that HtmlTagEntity is set before its template
            // entity is inspected.
            base.SetHtmlTagEntity(Value);
            IPropertyValueList tmpITemplateEntity;
            if (HtmlTagEntity.TemplateEntity.Supports<IPropertyValueList>(out tmpITemplateEntity))
            {
                _ColumnProperties = new HtmlColumnTagProperties(tmpITemplateEntity);
            }
        }

        #endregion
        #region Properties

        public HtmlColumnTagProperties ColumnProperties
        {
            get { return _ColumnProperties; }
        }

        public ITemplateEntity TemplateEntity
        {
            get { return GetTemplateEntity(); }
        }
        #endregion
    }
}
