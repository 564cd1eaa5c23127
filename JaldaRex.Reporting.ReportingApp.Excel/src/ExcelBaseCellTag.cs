/*
 * Base for tags that fill one block of output cells and never contain child entities.
 * PrepareOutput marks the tag ready only when its output range is assigned, and derived tags
 * narrow that flag further before producing. Requests to expand rows or columns around children
 * throw an exception. The expand row is the one after the output start, no delete row is ever
 * reported, and the remaining deletion members defer to the base entity.
 */
using System;
using JaldaRex.Reporting.ReportingApp.Excel.Commons;
using Garvovex.Cells.Wrapper;
using JaldaRex.Reporting.Interfaces;
using Aspose.Cells;

namespace JaldaRex.Reporting.ReportingApp.Excel
{
    public abstract class ExcelBaseCellTag : ExcelEntityCellTag<IWrappedWorksheet, AsposeRange>, ITagTemplateEntity
    {
        /// <summary>
        /// Set by PrepareOutput and read by the derived Produce methods; it stays false until
        /// PrepareOutput runs.
        /// </summary>
        protected bool FInited = false;

        public ExcelBaseCellTag(IWrappedWorksheet ws, ExcelSheetEntity ent) : base(ws, ent)
        {
        }

        protected virtual void PrepareOutput(IReportingFile Output)
        {
            FInited = OutputRange.Assigned;
        }

        ITemplateEntity ITagTemplateEntity.TemplateEntity { get { return TemplateEntity; } }

        protected ITemplateEntity TemplateEntity { get { return SheetEntity.TemplateEntity; } }

        internal override void ExpandColumnsAround(int ColCount, ref MultipleCellArea MCellArea, ref int ChildStartRow, ref int ChildEndRow)
        {
            throw new InvalidOperationException("Invalid ExpandColumnsAround");
        }

        internal override void ExpandRowsAround(int RowCount, ref MultipleCellArea MCellArea, ref int StartRow, ref int ChildStartColumn,
          ref int ChildEndColumn)
        {
            throw new InvalidOperationException("Invalid ExpandRowsAround");
        }

        internal override int GetExpandRowIndex()
        {
            // Rows are expanded from just below the first output row, so an output range starting
            // at row 7 gives 8.
            return (OutputRange.StartRow + 1);
        }

        internal override bool GetDeletionEffectedArea(ref MultipleCellArea MCellArea, ref int LastEffectedRow, ref int ChildStartColumn, ref int ChildEndColumn)
        {
            return base.GetDeletionEffectedArea(ref MCellArea, ref LastEffectedRow, ref ChildStartColumn, ref ChildEndColumn);
        }

        internal override void DeleteRows(ExcelEntity Entity, int Index, int RowCount)
        {
            base.DeleteRows(Entity, Index, RowCount);
        }

        internal override int DeleteUndeletedRows(out int MovedRows, out bool RowsHasBeenDeleted)
        {
            return base.DeleteUndeletedRows(out MovedRows, out RowsHasBeenDeleted);
        }

        internal override int GetDeleteRowIndex()
        {
            // -1 means this tag never asks for rows to be deleted.
            return (-1);
        }
    }
}
