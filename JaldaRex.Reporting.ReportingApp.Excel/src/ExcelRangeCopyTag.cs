/*
 * Copies a data range supplied by a derived class into the tag's output area, growing the area
 * first so the copy fits. PrepareOutput decides, before output begins, whether the template area
 * overlaps a table on the template sheet. Produce may restyle a private workbook copy of the data,
 * then expands rows and columns, and queues an ExcelRangeCopyTagOperation on the parent sheet
 * instead of copying right away. The virtual switches at the end choose pasting over the row
 * above, lateral and vertical growth, and which source formats survive.
 */
using Aspose.Cells;
using System;
using System.Linq;
using JaldaRex.Reporting.ReportingApp.Excel.Commons;
using Garvovex.Cells.Wrapper;

namespace JaldaRex.Reporting.ReportingApp.Excel
{
    public abstract class ExcelRangeCopyTag : ExcelExpandableTag
    {
        /// <summary>
        /// Returns the source range, or null when there is nothing to copy, in which case no copy
        /// operation is queued.
        /// </summary>
        protected abstract IWrappedRange GetDataRange();

        /// <summary>
        /// Passed to the queued operation as ExpandTable.
        /// </summary>
        private bool FListObjectPresent = false;

        public ExcelRangeCopyTag(IWrappedWorksheet ws, ExcelSheetEntity ent) : base(ws, ent)
        {
        }

        protected override void PrepareOutput(JaldaRex.Reporting.Interfaces.IReportingFile Output)
        {
            base.PrepareOutput(Output);
            CellRect ICellRect = new CellRect(true, this.SheetEntity.Area.StartRow, this.SheetEntity.Area.StartColumn, this.SheetEntity.Area.EndRow, this.SheetEntity.Area.EndColumn);
            // Tables are looked for only when the derived class allows it and source formats are
            // not kept.
            FListObjectPresent = this.LookForListObject() && !this.KeepSourceFormats();
            if (FListObjectPresent)
            {
                IWrappedListObjectCollection ListObjs = ExcelEntityHelper.ParentSheetEx(this).Sheet.ListObjects;
                for (int idx = 0; idx < ListObjs.Count(); idx++)
                {
                    IWrappedListObject ListObj = ListObjs[idx];
                    CellRect listObjArea = new CellRect(ListObj);
                    // When the sheet has tables, the flag ends true only if one of them intersects
                    // the template area; the loop stops at the first hit.
                    FListObjectPresent = listObjArea.IsIntersecting(ICellRect);
                    if (FListObjectPresent)
                    {
                        break;
                    }
                }
            }
        }

        protected void Produce()
        {
            if (FInited)
            {
                IWrappedRange DataRange = GetDataRange();
                int SelectedRowCount;
                ExcelRangeCopyTagOperation RangeCopyOp = new ExcelRangeCopyTagOperation();
                // The tag's own top-left output cell is emptied before any copy is queued.
                OutputRange.TopLeft.Value = null;
                if (DataRange != null)
                {
                    RangeCopyOp.FormatConditions = default(FormatConditionCollection[]);
                    RangeCopyOp.JustFirstRow = PasteOnAboveRow();
                    if (!KeepSourceFormats() || PasteOnAboveRow())
                    {
                        AsposeRange Range = DataRange.ToAsposeRange();
                        var WbTmp = new Garvovex.Cells.Wrapper.Workbook();
                        // Styles are applied to a copy of the whole source workbook, so the source
                        // range itself is left as it was; the range is then taken again on the
                        // copy's sheet with the same index.
                        WbTmp.Copy(Range.Worksheet.Workbook);
                        Range = Range.CellArea.GetRange(WbTmp.Worksheets[Range.Worksheet.Index]);
                        if (!KeepSourceFormats())
                        {
                            Aspose.Cells.Style Style = OutputRange.TopLeft.GetStyle();
                            // The top-left output cell's style is applied to the copied sheet.
                            // Wrap text is never taken from it, and number format only when
                            // KeepSourceNumericFormat returns false.
                            Garvovex.Cells.Wrapper.StyleFlag Flag = new Garvovex.Cells.Wrapper.StyleFlag(true);
                            ((Aspose.Cells.StyleFlag)Flag).NumberFormat = !KeepSourceNumericFormat();
                            ((Aspose.Cells.StyleFlag)Flag).WrapText = false;
                            Range.Worksheet.Cells.ApplyStyle(Style, Flag);
                            RangeCopyOp.FormatConditions = OutputRange.TopLeft.GetFormatConditions();
                        }
                        if (PasteOnAboveRow())
                        {
                            // Relative index -1 addresses the row above the output start; that
                            // cell's full style goes onto row 0 of the copied sheet.
                            Aspose.Cells.Style AboveRowStyle = OutputRange.Cells[-1, 0].GetStyle();
                            Garvovex.Cells.Wrapper.StyleFlag AboveRowStyleFlag = new Garvovex.Cells.Wrapper.StyleFlag(false);
                            ((Aspose.Cells.StyleFlag)AboveRowStyleFlag).All = true;
                            Range.Worksheet.Cells.ApplyRowStyle(0, AboveRowStyle, AboveRowStyleFlag);
                        }
                        DataRange = Range.Range;
                    }
                    if (PasteOnAboveRow())
                    {
                        // The first source row lands on the row above, so only the rest needs new
                        // rows: 5 source rows give 4.
                        SelectedRowCount = DataRange.RowCount - 1;
                    }
                    else
                    {
                        SelectedRowCount = DataRange.RowCount;
                    }
                }
                else
                {
                    SelectedRowCount = 0;
                }
                if (ExpandVertically())
                {
                    // Grows the area so it ends at StartRow + SelectedRowCount - 1; with start row
                    // 10 and 4 selected rows, the last row is 13.
                    ExpandRowsTo(OutputRange.EndRow + 1, OutputRange.StartRow + SelectedRowCount - 1);
                }
                if ((SelectedRowCount > 0) && ExpandLaterally())
                {
                    // Columns grow only when data rows exist; 3 data columns from start column 2
                    // make column 4 the last one.
                    ExpandColumnsTo(OutputRange.EndColumn + 1, OutputRange.StartColumn + DataRange.ColumnCount - 1);
                }
                if (DataRange != null)
                {
                    // The destination starts one row higher when pasting on the row above, and it
                    // takes the full size of the data.
                    RangeCopyOp.DestRange = OutputRange.GetRelativeRange(PasteOnAboveRow() ? -1 : 0, 0, DataRange.RowCount, DataRange.ColumnCount);
                    RangeCopyOp.ExpandTable = FListObjectPresent; //ListObject has been decided within the Prepare Output
                    RangeCopyOp.SourceRange = DataRange;
                    RangeCopyOp.KeepSourceFormats = KeepSourceFormats();
                    // The operation is only queued here; this method copies nothing.
                    ExcelEntityHelper.ParentSheetEx(this).OutputRangeCopyOps.Add(RangeCopyOp);
                }
            }
        }

        /// <summary>
        /// Defaults: paste in place, grow rows but not columns, keep source formats and number
        /// formats, and look for tables.
        /// </summary>
        protected virtual bool PasteOnAboveRow()
        {
            return false;
        }

        protected virtual bool ExpandLaterally()
        {
            return false;
        }

        protected virtual bool ExpandVertically()
        {
            return true;
        }

        protected virtual bool KeepSourceFormats()
        {
            return true;
        }

        protected virtual bool KeepSourceNumericFormat()
        {
            return true;
        }

        protected virtual bool LookForListObject()
        {
            return true;
        }

    }
}
