/*
 * Groups child tags laid out as one row and takes its output area from their bounding box.
 * FinalizeOutput finds the last row a kept child reaches, runs the pending deletions of the
 * children that ExcelEntityRangeGroupHelper reports, and deletes the rows left below that point
 * when the parent allows it. The expand and deletion queries add neighbouring areas to a shared
 * MultipleCellArea and pass adjusted bounds up the Parent chain.
 */
using System;
using System.Collections.Generic;

using Garvovex.Cells.Wrapper;
using JaldaRex.Reporting.ReportingApp.Excel.Commons;
using JaldaRex.Reporting.Interfaces;

namespace JaldaRex.Reporting.ReportingApp.Excel {
	public class ExcelEntityRow : ExcelEntityChildrenRange, ITag, ITagGroup {

		public ExcelEntityRow(IWrappedWorksheet ws) : base(ws) {
		}

		void ITagGroup.FinalizeOutput() {
			FinalizeOutput();
		}

		void ITagGroup.PostPrepareOutput() {
		}

		TagList ITagGroup.Tags {
			get {
				return Tags.UnknownAs<TagList>();
			}
		}

		/// <summary>
		/// For example, output rows 10-15 with children ending at row 12 delete 3 rows starting at
		/// row 13.
		/// </summary>
		public override void FinalizeOutput() {
			int LLastRow = -1;
			AsposeRange LRange = this.OutputRange;
			CellRect LRangeRect = LRange.CellArea;
			IWrappedWorksheet LSheet = LRange.Worksheet;
			List<ExcelEntity> LMissingDeletions = ExcelEntityRangeGroupHelper.GetMissingDeletionTags(this);
			// Children awaiting deletion are left out of the last-row scan, which stops once the
			// row's end is reached.
			if (LMissingDeletions != null) {
				foreach (ExcelEntity LTag in Tags)
					if ((LTag is ExcelEntityRange<IWrappedWorksheet, AsposeRange>) && (!LMissingDeletions.Contains(LTag))) {
						LLastRow = Math.Max(LLastRow, ((ExcelEntityRange<IWrappedWorksheet, AsposeRange>)LTag).OutputRange.EndRow);
						if (LLastRow >= LRangeRect.EndRow)
							break;
					}
				for (int i = 0; i < LMissingDeletions.Count; i++) {
					int LDontShiftRows = 0;
					ExcelEntity LTag = LMissingDeletions[i];
					// The row a pending deletion returns raises the last row only for range tags,
					// and only while the last row is still inside this row.
					int LRow = ExcelEntityHelper.DeleteUndeletedRowsEx(LTag, out LDontShiftRows);
					if ((LLastRow < LRow) && (LLastRow < LRangeRect.EndRow) && (LTag is ExcelEntityRange<IWrappedWorksheet, AsposeRange>))
						LLastRow = LRow;
				}
			}
			else {
				foreach (ExcelEntity LTag in Tags)
					if (LTag is ExcelEntityRange<IWrappedWorksheet, AsposeRange>) {
						LLastRow = Math.Max(LLastRow, ((ExcelEntityRange<IWrappedWorksheet, AsposeRange>)LTag).OutputRange.EndRow);
						if (LLastRow >= LRangeRect.EndRow)
							break;
					}
			}
			MultipleCellArea LCellArea = new MultipleCellArea();
			CellRect LAfterCellRect = LCellArea.Add();
			LAfterCellRect.CopyFrom(new CellRect(true, LRangeRect.EndRow + 1, LRangeRect.StartColumn, LRangeRect.EndRow + 1, LRangeRect.EndColumn));
			// The parent receives a one-row area just below this row and may widen it through the
			// refs. Rows are trimmed only if the parent returns true, as ExcelEntitySheet's
			// override does and ExcelEntityRow's does not.
			if (Parent.GetDeletionEffectedArea(ref LCellArea, ref LAfterCellRect.EndRow,
				ref LAfterCellRect.StartColumn, ref LAfterCellRect.EndColumn))
				LSheet.Cells.DeleteRows(LLastRow + 1, LRangeRect.EndRow - LLastRow, true);
			base.FinalizeOutput();
		}

		protected override ExcelEntityRange<IWrappedWorksheet, AsposeRange> GetRelativeParent() {
			return Parent.RelativeParent;
		}

		/// <summary>
		/// Adds two zero-height areas to the right of this row, one at its top and one below its
		/// bottom. It reports its own rows as the child span and lets the parent set the row bounds
		/// of those areas through the refs.
		/// </summary>
		internal override void ExpandColumnsAround(int ColCount, ref MultipleCellArea MCellArea,
			ref int ChildStartRow, ref int ChildEndRow) {
			int LColCount = ColCount;
			CellRect LBeforeCellRect = MCellArea.Add();
			CellRect LAfterCellRect = MCellArea.Add();
			LBeforeCellRect.CopyFrom(new CellRect(true, OutputRange.StartRow, OutputRange.EndColumn + 1,
				OutputRange.StartRow - 1, int.MaxValue));
			LAfterCellRect.CopyFrom(new CellRect(true, OutputRange.EndRow + 1, OutputRange.EndColumn + 1,
				OutputRange.EndRow, int.MaxValue));
			ChildStartRow = OutputRange.StartRow;
			ChildEndRow = OutputRange.EndRow;
			Parent.ExpandColumnsAround(LColCount, ref MCellArea, ref LBeforeCellRect.StartRow, ref LAfterCellRect.EndRow);
		}

		internal override void ExpandRowsAround(int RowCount, ref MultipleCellArea MCellArea, ref int StartRow,
			ref int ChildStartColumn, ref int ChildEndColumn) {
			int LRows = RowCount;
			CellRect LUsedRange = ExcelEntityHelper.ParentSheetEx(this).UsedOutputRange;
			// An expand row outside StartRow..EndRow+1, including -1 when no child gives one,
			// becomes EndRow+1. Otherwise it is raised to the start row of every collected area.
			int LMaxRow = this.GetExpandRowIndex();
			if ((LMaxRow < OutputRange.StartRow) || (LMaxRow > OutputRange.EndRow + 1))
				LMaxRow = OutputRange.EndRow + 1;
			else
				for (int i = 0; i < MCellArea.Count; i++)
					LMaxRow = Math.Max(LMaxRow, MCellArea[i].StartRow);
			// Areas on that row beside the child's columns are added, and the chosen row is
			// returned as StartRow.
			CellRect LBeforeCellRect = MCellArea.Add();
			CellRect LAfterCellRect = MCellArea.Add();
			LBeforeCellRect.CopyFrom(new CellRect(true, LMaxRow, OutputRange.StartColumn, LMaxRow,
				ChildStartColumn - 1));
			LAfterCellRect.CopyFrom(new CellRect(true, LMaxRow, ChildEndColumn + 1, LMaxRow,
				OutputRange.EndColumn));
			int LCurMaxRow = LMaxRow;
			Parent.ExpandRowsAround(LRows, ref MCellArea, ref LCurMaxRow, ref LBeforeCellRect.StartColumn,
				ref LAfterCellRect.EndColumn);
			StartRow = LMaxRow;
		}

		internal override int GetExpandRowIndex() {
			int LResult = -1;
			foreach (ExcelEntity LTag in Tags)
				if (LTag is ExcelEntityRange<IWrappedWorksheet, AsposeRange>) {
					LResult = Math.Max(LResult, ((ExcelEntityRange<IWrappedWorksheet, AsposeRange>)LTag).GetExpandRowIndex());
				}
			return LResult;
		}

		internal override bool GetDeletionEffectedArea(ref MultipleCellArea MCellArea, ref int LastEffectedRow,
			ref int ChildStartColumn, ref int ChildEndColumn) {
			CellRect LRect = OutputRange.CellArea;
			int LColRemain = -1;
			bool SameStartColumn = (LRect.StartColumn == ChildStartColumn);
			// Forwards only the sides that line up with the child's columns and passes a scratch
			// variable for the others. The parent's answer is ignored and false is returned.
			if (SameStartColumn && (LRect.EndColumn == ChildEndColumn))
				Parent.GetDeletionEffectedArea(ref MCellArea, ref LColRemain, ref ChildStartColumn, ref ChildEndColumn);
			else if (SameStartColumn)
				Parent.GetDeletionEffectedArea(ref MCellArea, ref LColRemain, ref ChildStartColumn, ref LColRemain);
			else if (LRect.EndColumn == ChildEndColumn)
				Parent.GetDeletionEffectedArea(ref MCellArea, ref LColRemain, ref LColRemain, ref ChildEndColumn);
			LastEffectedRow = LRect.EndRow;
			return false;
		}

		protected override ExcelCellCoordinate GetReferenceCoordinates() {
			throw new NotSupportedException();
		}

	}

}
