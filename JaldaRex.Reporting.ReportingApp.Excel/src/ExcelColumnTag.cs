/*
 * Supplies one data column as a range cut from an exported BIFF or CSV workbook, for the inherited
 * range-copy tag. Setting SheetEntity parses the tag's property list into FColumnProperties.
 * PrepareOutput resolves the template column into FColumn and clears FInited when there is none.
 * GetDataRange prefers an export from the column itself, then one from its table using the
 * column's Index. The header row is kept, dropped or moved to the row above according to
 * ShowHeader. With no properties, the header is kept and the tag expands vertically.
 */
using System;
using JaldaRex.Reporting;
using JaldaRex.Reporting.Interfaces;
using JaldaRex.Reporting.ReportingApp.Excel.Base;
using JaldaRex.Reporting.ReportingApp.Excel.Commons;
using Garvovex.Cells.Wrapper;

namespace JaldaRex.Reporting.ReportingApp.Excel
{
    public class ExcelColumnTag : ExcelRangeCopyTag, ITag
    {
        /// <summary>
        /// Null when the template entity is not a template column; PrepareOutput then leaves the
        /// tag uninitialised.
        /// </summary>
        private IDataColumn FColumn;

        /// <summary>
        /// Stays null when the template entity has no property list. The defaults used by the
        /// overrides below then apply.
        /// </summary>
        private ExcelColumnTagProperties FColumnProperties;

        
        public ExcelColumnTag(IWrappedWorksheet ws, ExcelSheetEntity ent)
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
            if (SheetEntity.TemplateEntity.UnknownSupports<ITemplateColumn>(out ITemplateColumn e))
            {
                this.FColumn = e.DataColumn;
            }
            else
            {
                this.FColumn = null;
            }
            base.PrepareOutput(Output);
            this.FInited = (this.FInited && (this.FColumn != null));
        }

        public override ExcelSheetEntity SheetEntity
        {
            get { return base.SheetEntity; }
            // Properties are rebuilt only when the new entity offers a property list; otherwise
            // the previous value is left as is.
            set
            {
                base.SheetEntity = value;
                if (SheetEntity.TemplateEntity.UnknownSupports<IPropertyValueList>(out IPropertyValueList e))
                {
                    this.FColumnProperties = new ExcelColumnTagProperties(e);
                }
            }
        }


        protected override IWrappedRange GetDataRange()
        {
            IWrappedRange range;
            // Stays 0 for a column-level export, which holds only this column. A table export uses
            // the column's Index instead.
            int colIndex = 0;
            Workbook workbook;
            if (this.FColumn.UnknownSupports<IExportToBiff>(out IExportToBiff iBiff))
            {
                string biffFile = iBiff.ExportToBiff();
                // An empty file name means nothing was exported, so no workbook is built and the
                // method returns null.
                if (!string.IsNullOrEmpty(biffFile))
                {
                    workbook = new Workbook(biffFile);
                }
                else
                {
                    workbook = null;
                }
            }
            else if (this.FColumn.UnknownSupports<IExportToCsv>(out IExportToCsv iCsv))
            {
                workbook = new Workbook();
                string csvFile = iCsv.ExportToCsv();
                if (!string.IsNullOrEmpty(csvFile))
                {
                    workbook.Worksheets[0].Cells.ImportCSV(csvFile,";", true, 0, 0);
                }
                else
                {
                    workbook = null;
                }
            }
            else
            {
                IDataTable table = this.FColumn.DataTable;
                colIndex = this.FColumn.Index;
                if (table.UnknownSupports<IExportToBiff>(out iBiff))
                {
                    string biffFile = iBiff.ExportToBiff();
                    if (!string.IsNullOrEmpty(biffFile))
                    {
                        workbook = new Workbook(biffFile);
                    }
                    else
                    {
                        workbook = null;
                    }
                }
                else if (table.UnknownSupports<IExportToCsv>(out iCsv))
                {
                    workbook = new Workbook();
                    string csvFile = iCsv.ExportToCsv();
                    if (!string.IsNullOrEmpty(csvFile))
                    {
                        workbook.Worksheets[0].Cells.ImportCSV(csvFile, ";", true, 0, 0);
                    }
                    else
                    {
                        workbook = null;
                    }
                }
                else
                {
                    workbook = null;
                }

            }
            if (workbook != null)
            {
                // MaxDataRow is the last used row index. Skipping row 0 leaves MaxDataRow rows;
                // for example, MaxDataRow 5 gives rows 1 to 5. A header-only sheet (MaxDataRow 0)
                // returns null.
                if (this.FColumnProperties != null && this.FColumnProperties.ShowHeader == ExcelTableTagShowHeader.Hide) //don't add the column header
                {
                    if (workbook.Worksheets[0].Cells.MaxDataRow > 0)
                    {
                        range = workbook.Worksheets[0].Cells.CreateRange(1, colIndex, workbook.Worksheets[0].Cells.MaxDataRow, 1);
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    // Rows 0 to MaxDataRow, with at least one row. For an empty sheet, where
                    // MaxDataRow is -1, Math.Max(1, 0) still gives a single cell.
                    range = workbook.Worksheets[0].Cells.CreateRange(0, colIndex, Math.Max(1, workbook.Worksheets[0].Cells.MaxDataRow + 1), 1);
                }

                // The wrap setting comes from the owning table's properties, not the column's. It
                // is applied to the whole first sheet.
                if (SheetEntity.TemplateEntity.UnknownSupports<ITemplateColumn>(out ITemplateColumn tempColumn) && tempColumn.Table.UnknownSupports<IPropertyValueList>(out IPropertyValueList valueList))
                {
                    var tableProperties = new ExcelTableTagProperties(valueList);

                    var style = workbook.CreateStyle();
                    style.IsTextWrapped = tableProperties.WrapText;
                    StyleFlag flag = new StyleFlag() { WrapText = tableProperties.WrapText };
                    workbook.Worksheets[0].Cells.ApplyStyle(style, flag);
                }
            }
            else
            {
                return null;
            }
            return range;
        }

        protected override bool PasteOnAboveRow()
        {
            // True only when the header is set to appear on the row above the pasted data.
            return this.FColumnProperties != null && this.FColumnProperties.ShowHeader == ExcelTableTagShowHeader.ShowOnUpperRow;
        }

        protected override bool ExpandVertically()
        {
            return this.FColumnProperties == null || this.FColumnProperties.ExpandVertically;
        }

        protected override bool KeepSourceFormats()
        {
            return SheetEntity.TemplateEntity.UnknownAs<ITemplateColumn>().KeepSourceFormats;
        }

        protected override bool KeepSourceNumericFormat()
        {
            return !string.IsNullOrEmpty(SheetEntity.TemplateEntity.UnknownAs<ITemplateColumn>().Format);
        }
    }
}
