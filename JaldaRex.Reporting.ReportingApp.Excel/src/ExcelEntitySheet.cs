/*
 * Produces one output worksheet. It binds the output workbook's sheet at Sheet's index, keeps a
 * helper row at the top while children write from row 1, and removes that row at finalization.
 * Copy operations queued in OutputRangeCopyOps are refreshed whenever ranges regenerate, then
 * replayed in FinalizeOutput for values, column widths, conditional formats and table extents. Its
 * expand and deletion overrides answer with sheet-wide bounds and do not call a parent.
 * BeginExpand and EndExpand batch the refreshes of dependent ranges, which UpdateRangeAfterRow and
 * UpdateRangeAfterCol wrap.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Aspose.Cells;
using Garvovex.Cells.Wrapper;
using JaldaRex.Reporting.Interfaces;
using JaldaRex.Reporting.ReportingApp.Excel.Commons;

namespace JaldaRex.Reporting.ReportingApp.Excel {
	public class ExcelEntitySheet : ExcelEntityChildrenRange {

		private IWrappedWorksheet FOutputSheet;
		/// <summary>
		/// Display range of the output sheet, left empty when it exceeds the format limits.
		/// </summary>
		private AsposeRange FOutputDisplayRange;
		/// <summary>
		/// Nesting depth of BeginExpand/EndExpand. The two bounds below hold the lowest pending row
		/// and column, with int.MaxValue meaning none is pending.
		/// </summary>
		private int FUpdateRangeLock;
		private int FUpdateRangeRow;
		private int FUpdateRangeCol;
		private List<ExcelRangeCopyTagOperation> FOutputRangeCopyOps;

		public ExcelEntitySheet(IWrappedWorksheet ws)
			: base(ws) {
			this.FUpdateRangeLock = 0;
			this.FOutputRangeCopyOps = new List<ExcelRangeCopyTagOperation>();
		}

		public override void PrepareOutput(IReportingFile Output) {
			SetOutputSheet((((ExcelFile)Output).Workbook.Worksheets[Sheet.Index]));
			// Helper row at the top, matching output coordinates that start at row 1;
			// FinalizeOutput deletes it.
			OutputSheet.Cells.InsertRows(0, 1, true);
			base.PrepareOutput(Output);
			FInited = true;
		}

		public override void FinalizeOutput() {
			bool[] LCols = new bool[0];
			double[] LColWidths = new double[0];

			// Each queued copy writes the source values into a destination sized like the source.
			foreach (ExcelRangeCopyTagOperation LOp in FOutputRangeCopyOps) {
				IWrappedRange LR = LOp.SourceRange;
				AsposeRange LTR = LOp.DestRange.Clone(null, -1, -1, LR.RowCount,
					LR.ColumnCount);
				LTR.Copy(new AsposeRange(LR), AsposeRangeCopyMethod.Values);
				// LCols marks columns touched by an earlier copy, and LColWidths keeps each
				// column's width from before that first touch.
				if (LTR.StartColumn + LTR.ColumnCount > LCols.Length) {
					Array.Resize(ref LCols, LTR.StartColumn + LTR.ColumnCount);
					Array.Resize(ref LColWidths, LTR.StartColumn + LTR.ColumnCount);
				}
				for (int i = 0; i < LTR.ColumnCount; i++) {
					double LSourceColWidth = LR.Worksheet.Cells.GetColumnWidth(LR.FirstColumn + i);
					int iot = LTR.StartColumn + i;
					IWrappedCells oc = LTR.Worksheet.Cells;
					// Hidden columns are skipped. With KeepSourceFormats a narrower column is
					// widened to the source width; otherwise a column that became narrower than
					// its recorded width is restored.
					if (!oc.IsColumnHidden(iot)) {
						if (!LCols[iot])
							LColWidths[iot] = oc.GetColumnWidth(iot);
						if (LOp.KeepSourceFormats) {
							if (oc.GetColumnWidth(iot) < LSourceColWidth)
								oc.SetColumnWidth(iot, LSourceColWidth);
						}
						else if (!LCols[iot])
							oc.SetColumnWidth(iot, LColWidths[iot]);
						else if (oc.GetColumnWidth(iot) < LColWidths[iot])
							oc.SetColumnWidth(iot, LColWidths[iot]);
						LCols[iot] = true;
					}
				}
				if (LOp.FormatConditions != null) {
					// With JustFirstRow, conditions get an area from GetRelativeArea, and only for
					// copies over one row; otherwise they get the whole destination.
					if (LOp.JustFirstRow) {
						if (LTR.RowCount > 1)
							foreach (FormatConditionCollection fc in LOp.FormatConditions) {
								fc.AddArea((CellArea)LTR.CellArea.GetRelativeArea(1, 0, false, 0, 0));
							}
					}
					else
						foreach (FormatConditionCollection fc in LOp.FormatConditions) {
							fc.AddArea((CellArea)LTR.CellArea);
						}
				}
				// The first table that intersects the destination is grown, never shrunk, to reach
				// the destination's last row and column.
				if (LOp.ExpandTable) {
					IWrappedListObjectCollection loc = LTR.Worksheet.ListObjects;
					for (int i = 0; i < loc.Count(); i++) {
						IWrappedListObject W = loc[i];
						CellRect LRect = new CellRect(W);
						if (LRect.IsIntersecting((CellRect)LOp.DestRange)) {
							W.Resize(W.StartRow, W.StartColumn, Math.Max(W.EndRow, LOp.DestRange.EndRow),
								Math.Max(W.EndColumn, LOp.DestRange.EndColumn), W.ShowHeaderRow);
							break;
						}
					}
				}
			}
			ClearOutputRangeCopyOps();
			base.FinalizeOutput();
			// Removing the helper row after base finalization shifts all output up one row.
			OutputSheet.Cells.DeleteRows(0, 1, true);
			OutputSheet.ActiveCell = "A1";
		}

		protected override ExcelEntity GetParentSheet() {
			return this;
		}

		protected override ExcelCellCoordinate GetReferenceCoordinates() {
			ExcelCellCoordinate LResult;
			LResult.Row = 0;
			LResult.Column = 0;
			return LResult;
		}

		protected override ExcelEntityRange<IWrappedWorksheet, AsposeRange> GetRelativeParent() {
			return this;
		}

		protected override ExcelCellCoordinate InnerGetOutputCoordinates() {
			ExcelCellCoordinate LResult;
			LResult.Row = 1;
			LResult.Column = 0;
			return LResult;
		}

		protected override AsposeRange InnerGetOutputRange() {
			return base.InnerGetOutputRange();
		}

		protected override void ExpandRowsTo(int Index, int TotalRows) {
			base.ExpandRowsTo(Index, TotalRows);
		}

		protected override void RegenerateOutputRange(ref AsposeRange Range) {
			base.RegenerateOutputRange(ref Range);
			if (FOutputDisplayRange.Assigned)
				FOutputDisplayRange.Refresh();
			// Queued destinations follow the regenerated ranges. Each element is stored back so
			// the refresh is kept if the element type is a value type.
			for (int i = 0; i < FOutputRangeCopyOps.Count; i++) {
				ExcelRangeCopyTagOperation LHelperOp = FOutputRangeCopyOps[i];
				LHelperOp.DestRange.Refresh();
				FOutputRangeCopyOps[i] = LHelperOp;
			}

		}

		/// <summary>
		/// Adds the used area to the right of this output range, both above and below the child's
		/// rows.
		/// </summary>
		internal override void ExpandColumnsAround(int ColCount, ref MultipleCellArea MCellArea,
			ref int ChildStartRow, ref int ChildEndRow) {
			CellRect LUsedRange = UsedOutputRange;
			CellRect LBeforeRect = MCellArea.Add();
			CellRect LAfterRect = MCellArea.Add();
			LBeforeRect.CopyFrom(
				new CellRect(true, 0, OutputRange.EndColumn + 1, ChildStartRow - 1, LUsedRange.EndColumn));
			LAfterRect.CopyFrom(new CellRect(true, ChildEndRow + 1, OutputRange.EndColumn + 1,
				LUsedRange.EndRow, LUsedRange.EndColumn));
		}

		/// <summary>
		/// Widens the child's span to every column from 0 to the largest of the output range, the
		/// used range and the cells' last column.
		/// </summary>
		internal override void ExpandRowsAround(int RowCount, ref MultipleCellArea MCellArea, ref int StartRow,
			ref int ChildStartColumn, ref int ChildEndColumn) {
			ChildStartColumn = 0;
			ChildEndColumn = Math.Max(OutputRange.EndColumn, Math.Max(UsedOutputRange.EndColumn,
				OutputSheet.Cells.MaxColumn));
		}

		/// <summary>
		/// Returns true with the whole used output range, which lets a direct child row trim its
		/// trailing rows.
		/// </summary>
		internal override bool GetDeletionEffectedArea(ref MultipleCellArea MCellArea, ref int LastEffectedRow,
			ref int ChildStartColumn, ref int ChildEndColumn) {
			LastEffectedRow = UsedOutputRange.EndRow;
			ChildStartColumn = 0;
			ChildEndColumn = UsedOutputRange.EndColumn;
			return true;
		}

		private CellRect GetUsedOutputRange() {
			return FOutputDisplayRange.CellArea;
		}

		private CellRect GetUsedRange() {
			return new CellRect(Sheet.Cells.MaxDisplayRange);
		}

		protected void SetOutputSheet(IWrappedWorksheet Value) {
			FOutputSheet = Value;
			// A null sheet or an out-of-bounds display range leaves an empty range, which
			// RegenerateOutputRange refreshes only when Assigned.
			if ((FOutputSheet != null) && (CheckRangeBounds(FOutputSheet.Cells.MaxDisplayRange)))
				FOutputDisplayRange = new AsposeRange(FOutputSheet.Cells.MaxDisplayRange);
			else
				FOutputDisplayRange = new AsposeRange();
			return;
		}

		protected bool CheckRangeBounds(IWrappedRange range) {
			int LMaxRowCount;
			int LMaxColCount;
			if (range.Worksheet.Workbook.FileFormat == FileFormatType.Xlsx) {
				LMaxRowCount = Constants.MaxXlsxRows;
				LMaxColCount = Constants.MaxXlsxColumns;
			}
			else {
				LMaxRowCount = Constants.MaxXlsRows;
				LMaxColCount = Constants.MaxXlsColumns;
			}
			// Xlsx workbooks use the Xlsx limits and other formats use the Xls ones. A count equal
			// to its limit fails.
			return (range.ColumnCount < LMaxColCount) && (range.RowCount < LMaxRowCount);
		}

		internal void CopyRows(AsposeRange SourceRange, IWrappedCell DestCell, int Count, bool CopyRow) {

			IWrappedWorksheet LSourceSheet = SourceRange.Worksheet;
			IWrappedWorksheet LDestSheet = DestCell.Worksheet;
			CellRect LSourceRect = SourceRange.CellArea;
			IWrappedCells LDestCells = LDestSheet.Cells;
			IShapeCollection LDestShapes = LDestSheet.Shapes;
			int LDestRow;
			// When the destination is the source's top-left cell, the source counts as the first
			// copy, so one fewer copy is made, starting below it.
			if (SourceRange.Range[0, 0] == DestCell) {
				Count--;
				LDestRow = DestCell.Row + LSourceRect.RowCount;
			}
			else
				LDestRow = DestCell.Row;

			IWrappedWorksheet LTempSheet;
			// If same-sheet copies would overlap the source, the source is first copied into a new
			// workbook's sheet so it is not overwritten while being read.
			if (LDestSheet == LSourceSheet) {
				AsposeRange LTestRange = new AsposeRange(LDestSheet, LDestRow, DestCell.Column,
					LSourceRect.RowCount * Count, LSourceRect.ColumnCount);
				if (LTestRange.IsIntersecting(SourceRange)) {
					Garvovex.Cells.Wrapper.Workbook LWorkbook = new Garvovex.Cells.Wrapper.Workbook();
					LTempSheet = LWorkbook.Worksheets[0];
					AsposeRange LTempRange = new AsposeRange(LTempSheet, 0, 0, LSourceRect.RowCount,
						LSourceRect.ColumnCount);
					LTempRange.Copy(LSourceRect.GetRange(LSourceSheet));
					LSourceSheet = LTempSheet;
					LSourceRect = LTempRange.CellArea;
				}
			}
			else
				LTempSheet = null;
			int LCopiedRows = 0;
			int LCopySize = 1;
			// The copies double in size. After the first block the copied area becomes the source,
			// and each pass copies as many blocks as already exist, capped by what remains; Count
			// 7 copies 1, 1, 2 and then 3 blocks.
			while (LCopiedRows < Count) {
				AsposeRange LCopiedRange = new AsposeRange(LDestSheet, LDestRow, DestCell.Column,
					LSourceRect.RowCount, LSourceRect.ColumnCount);
				CellRect LCopiedRect = LCopiedRange.CellArea;
				LDestCells.ClearRange((CellArea)LCopiedRect);
				LDestShapes.DeleteInRange((CellArea)LCopiedRect);
				if (CopyRow)
					LCopiedRange.Copy(LSourceRect.GetRange(LSourceSheet), AsposeRangeCopyMethod.Idioms);
				else
					LCopiedRange.Copy(LSourceRect.GetRange(LSourceSheet));

				LDestRow += LSourceRect.RowCount;
				LCopiedRows += LCopySize;
				if (LCopiedRows == 1) {
					LSourceRect = (CellRect)LCopiedRange;
					LSourceSheet = LDestSheet;
				}
				else {
					LCopySize = Math.Min(Count - LCopiedRows, LCopiedRows);
					if (LCopySize <= 0)
						return;
					// The source is regrown from the first copied block to span LCopySize blocks.
					LSourceRect = new CellRect(LSourceRect.StartRow, LSourceRect.StartColumn,
						SourceRange.RowCount * LCopySize, LSourceRect.ColumnCount);
				}
			}
		}

		/// <summary>
		/// Moves range up to DestRow while the cells below it keep their rows. For example, range
		/// rows 10-12 with DestRow 7 insert 3 rows at row 13 across its columns, then delete rows
		/// 7-9.
		/// </summary>
		internal void ShiftRangeToRow(AsposeRange range, int DestRow) {
			int LRows = range.Row - DestRow;
			int LOldRow = range.EndRow + 1;
			// Records DestRow as pending; the stored bounds refresh the dependent ranges again
			// after the insert.
			UpdateRangeAfterRow(DestRow);
			range.Worksheet.Cells.InsertRange((CellArea)new CellRect(LOldRow, range.StartColumn, 1, range.ColumnCount),
				LRows, ShiftType.Down, true);
			ExcelEntityRangeHelper.InnerUpdateRange(this, FUpdateRangeRow, FUpdateRangeCol);
			range.Worksheet.Cells.DeleteRange(DestRow, range.StartColumn, range.Row - 1, range.EndColumn,
				ShiftType.Up);
		}

		internal void BeginExpand() {
			// Only the outermost call resets the pending bounds.
			if (Interlocked.Increment(ref FUpdateRangeLock) == 1) {
				FUpdateRangeRow = int.MaxValue;
				FUpdateRangeCol = int.MaxValue;
			}
		}

		/// <summary>
		/// Lowers the pending row and refreshes at once; the outermost EndExpand refreshes again.
		/// </summary>
		internal void UpdateRangeAfterRow(int AfterRow) {
			BeginExpand();
			try {
				FUpdateRangeRow = Math.Min(FUpdateRangeRow, AfterRow);
				if ((FUpdateRangeRow < int.MaxValue) || (FUpdateRangeCol < int.MaxValue))
					ExcelEntityRangeHelper.InnerUpdateRange(this, FUpdateRangeRow, FUpdateRangeCol);
			}
			finally {
				EndExpand();
			}
		}

		internal void UpdateRangeAfterCol(int AfterCol) {
			BeginExpand();
			try {
				FUpdateRangeCol = Math.Min(FUpdateRangeCol, AfterCol);
				if ((FUpdateRangeRow < int.MaxValue) || (FUpdateRangeCol < int.MaxValue))
					ExcelEntityRangeHelper.InnerUpdateRange(this, FUpdateRangeRow, FUpdateRangeCol);
			}
			finally {
				EndExpand();
			}
		}

		internal void EndExpand() {
			// The bounds are not reset here, so the next outermost BeginExpand clears them.
			if (Interlocked.Decrement(ref FUpdateRangeLock) == 0) {
				if ((FUpdateRangeRow < int.MaxValue) || (FUpdateRangeCol < int.MaxValue))
					ExcelEntityRangeHelper.InnerUpdateRange(this, FUpdateRangeRow, FUpdateRangeCol);
			}
		}

		public void ClearOutputRangeCopyOps() {
			foreach (ExcelRangeCopyTagOperation LOp in this.FOutputRangeCopyOps)
				LOp.Dispose();
			this.FOutputRangeCopyOps.Clear();
		}

		/// <summary>
		/// Taken from Sheet, whereas UsedOutputRange comes from the output sheet's captured display
		/// range.
		/// </summary>
		public CellRect UsedRange {
			get {
				return new CellRect(Sheet.Cells.MaxDisplayRange);
			}
		}

		public IWrappedWorksheet OutputSheet {
			get {
				return FOutputSheet;
			}
		}

		public CellRect UsedOutputRange {
			get {
				return FOutputDisplayRange.CellArea;
			}
		}

		public List<ExcelRangeCopyTagOperation> OutputRangeCopyOps {
			get {
				return FOutputRangeCopyOps;
			}
		}

	}

}
