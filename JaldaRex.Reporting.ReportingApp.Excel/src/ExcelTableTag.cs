/*
 * Supplies a whole data table as a range cut from an exported BIFF or CSV workbook, for the
 * inherited range-copy tag. Setting SheetEntity parses the table properties. PrepareOutput
 * resolves the template table and clears FInited when there is none. GetDataRange cuts the used
 * area, keeping or dropping the header row. With no properties, the header is kept, the tag
 * expands vertically but not laterally, and no wrap style is applied.
 */
using JaldaRex.Reporting;
using JaldaRex.Reporting.Interfaces;
using JaldaRex.Reporting.ReportingApp.Excel.Base;
using JaldaRex.Reporting.ReportingApp.Excel.Commons;
using Garvovex.Cells.Wrapper;

namespace JaldaRex.Reporting.ReportingApp.Excel
{
    public class ExcelTableTag : ExcelRangeCopyTag, ITag
    {
        /// <summary>
        /// Null unless the template entity is a template table.
        /// </summary>
        private IDataTable FTable;

        private ExcelTableTagProperties FTableProperties;

        
        public ExcelTableTag(IWrappedWorksheet ws, ExcelSheetEntity ent)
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
            if (SheetEntity.TemplateEntity.UnknownSupports<ITemplateTable>(out ITemplateTable ent))
            {
                this.FTable = ent.DataTable;
            }
            else
            {
                this.FTable = null;
            }

            base.PrepareOutput(Output);

            this.FInited = (this.FInited && (this.FTable != null));
        }
        

        /// <summary>
        /// ITag.Produce reaches the inherited Produce through this method.
        /// </summary>
        private void Produce()
        {
            base.Produce();
        }

        public override ExcelSheetEntity SheetEntity
        {
            get { return base.SheetEntity; }
            set
            {
                base.SheetEntity = value;
                // Properties are rebuilt only when the entity offers a property list; otherwise
                // the earlier value stays.
                if (SheetEntity.TemplateEntity.UnknownSupports<IPropertyValueList>(out IPropertyValueList e))
                {
                    this.FTableProperties = new ExcelTableTagProperties(e);
                }
            }
        }



        protected override IWrappedRange GetDataRange()
        {
            Workbook workbook;
            // Only exports offered by the table itself are used. With neither BIFF nor CSV, the
            // method returns null.
            if (this.FTable.UnknownSupports<IExportToBiff>(out IExportToBiff iBiff))
            {
                string biffFile = iBiff.ExportToBiff();
                if (biffFile != "")
                {
                    workbook = new Workbook(biffFile);
                }
                else
                {
                    workbook = null;
                }
            }
            else if (this.FTable.UnknownSupports<IExportToCsv>(out IExportToCsv iCsv))
            {
                workbook = new Workbook();
                string csvFile = iCsv.ExportToCsv();
                if (csvFile != "")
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
            IWrappedRange range;
            if (workbook != null)
            {
                if (this.FTableProperties != null && this.FTableProperties.ShowHeaders == ExcelTableTagShowHeader.Hide) //don't add the table header
                {
                    // With Hide, row 0 is skipped. For example, MaxDataRow 4 and MaxDataColumn 2
                    // give a range starting at row 1 that is 4 rows by 3 columns. A sheet holding
                    // only a header returns null.
                    if (workbook.Worksheets[0].Cells.MaxDataRow > 0)
                    {
                        range = workbook.Worksheets[0].Cells.CreateRange(1, 0, workbook.Worksheets[0].Cells.MaxDataRow, workbook.Worksheets[0].Cells.MaxDataColumn + 1);
                    }
                    else
                    {
                        return null;
                    }
                }
                else if (workbook.Worksheets[0].Cells.MaxDataRow >= 0 && workbook.Worksheets[0].Cells.MaxDataColumn >= 0)
                {
                    // Takes everything from A1 to the last used cell, header included.
                    range = workbook.Worksheets[0].Cells.CreateRange(0, 0, workbook.Worksheets[0].Cells.MaxDataRow + 1, workbook.Worksheets[0].Cells.MaxDataColumn + 1);
                }
                else //Add one empty cell
                {
                    // An empty sheet still yields one cell, so the tag gets a range to paste.
                    range = workbook.Worksheets[0].Cells.CreateRange(0, 0, 1, 1);
                }

                // Wrap is set on the whole first sheet, and only when properties exist.
                if (this.FTableProperties != null)
                {
                    var style = workbook.CreateStyle();
                    style.IsTextWrapped = this.FTableProperties.WrapText;
                    StyleFlag flag = new StyleFlag() { WrapText = this.FTableProperties.WrapText };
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
            // True only when headers are set to go on the row above.
            return this.FTableProperties != null && this.FTableProperties.ShowHeaders == ExcelTableTagShowHeader.ShowOnUpperRow;
        }

        protected override bool ExpandLaterally()
        {
            return this.FTableProperties != null && this.FTableProperties.ExpandLaterally;
        }

        protected override bool ExpandVertically()
        {
            return this.FTableProperties == null || this.FTableProperties.ExpandVertically;
        }

        protected override bool KeepSourceFormats()
        {
            return SheetEntity.TemplateEntity.UnknownAs<ITemplateTable>().KeepSourceFormats;
        }
    }
}
