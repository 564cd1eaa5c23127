/*
 * Gives a cell tag an output range the size of its template area and keeps a marker cell just
 * below that range on the output sheet. The marker is taken when output coordinates are computed
 * and moved up by DeleteRows. It is then compared with the range start to decide whether leftover
 * rows must be deleted. Row and column growth defers to the base entity's standard and inner
 * expand helpers, and clearing the cache also refreshes the range.
 */
using System;
using JaldaRex.Reporting.ReportingApp.Excel.Commons;
using Garvovex.Cells.Wrapper;
using Aspose.Cells;

namespace JaldaRex.Reporting.ReportingApp.Excel
{
    public abstract class ExcelExpandableTag : ExcelBaseCellTag
    {
        /// <summary>
        /// Marker cell one row past the bottom of the output area, in its first column; null when
        /// there is no output sheet.
        /// </summary>
        private IWrappedCell FLastCell = null;

        public ExcelExpandableTag(IWrappedWorksheet ws, ExcelSheetEntity ent) : base(ws, ent)
        {
        }

        internal override int DeleteUndeletedRows(out int MovedRows, out bool RowsHasBeenDeleted)
        {
            MovedRows = 0;
            RowsHasBeenDeleted = false;
            int Result;
            // Rows are deleted only when the marker has reached or passed the output start row;
            // see GetDeleteRowIndex.
            if (GetDeleteRowIndex() > -1)
            {
                Result = FLastCell.Row - 1;
                // The count is EndRow minus Result: with EndRow 12 and the marker at row 10,
                // Result is 9 and 3 rows are deleted from index 12.
                RowsHasBeenDeleted = this.StandardDeleteRows(OutputRange.EndRow, OutputRange.EndRow - Result, out MovedRows);
            }
            else
            {
                Result = OutputRange.EndRow;
            }
            return Result;
        }

        internal override int GetDeleteRowIndex()
        {
            // The marker row is returned only once it sits at or above the output start row;
            // otherwise -1 means nothing to delete.
            if (FLastCell.Row <= OutputRange.Row) return FLastCell.Row;
            else return -1;
        }

        protected override ExcelCellCoordinate InnerGetOutputCoordinates()
        {
            ExcelCellCoordinate TheoreticalOutputCoords = base.InnerGetOutputCoordinates();
            IWrappedWorksheet OutputSheet = ExcelEntityHelper.ParentSheetEx(this).OutputSheet;
            if (OutputSheet != null)
            {
                // For an area at output row 10 spanning 3 rows, the marker is row 13 in the same
                // column.
                FLastCell = OutputSheet.Cells[(TheoreticalOutputCoords.Row + this.SheetEntity.Area.RowCount), TheoreticalOutputCoords.Column];
            }
            else
            {
                FLastCell = null;
            }
            return TheoreticalOutputCoords;
        }

        protected override Garvovex.Cells.Wrapper.AsposeRange InnerGetOutputRange()
        {
            if (ExcelEntityHelper.ParentSheetEx(this).OutputSheet != null)
            {
                ExcelCellCoordinate OC = this.OutputCoordinates;
                return new Garvovex.Cells.Wrapper.AsposeRange(ExcelEntityHelper.ParentSheetEx(this).OutputSheet, OC.Row, OC.Column,
                    this.SheetEntity.Area.RowCount, this.SheetEntity.Area.ColumnCount);
            }

            // With no output sheet a default range is returned.
            return new Garvovex.Cells.Wrapper.AsposeRange();
        }

        protected override void ClearOutputCache()
        {
            base.ClearOutputCache();
            this.RefreshRange();
        }

        internal override void DeleteRows(ExcelEntity Entity, int Index, int RowCount)
        {
            if (FLastCell != null)
            {
                // The marker follows deleted rows by moving up RowCount rows in its column, so row
                // 13 with 2 deleted rows becomes row 12.
                int r = FLastCell.Row;
                int c = FLastCell.Column;
                FLastCell = FLastCell.Worksheet.Cells[r - RowCount, c];
            }
        }

        internal override void ExpandColumns(int Index, int ColCount)
        {
            this.StandardExpandColumns(Index, ColCount);
        }

        protected override void ExpandColumnsTo(int Index, int TotalCols)
        {
            this.InnerExpandColumnsTo(Index, TotalCols);
        }

        internal override void ExpandRows(int Index, int RowCount)
        {
            this.StandardExpandRows(Index, RowCount);
        }

        protected override void ExpandRowsTo(int Index, int TotalRows)
        {
            this.InnerExpandRowsTo(Index, TotalRows);
        }

        protected override void RegenerateOutputRange(ref Garvovex.Cells.Wrapper.AsposeRange Range)
        {
            // An unassigned range has nothing to refresh.
            if (Range.Assigned)
            {
                Range.Refresh();
            }
        }
    }
}
