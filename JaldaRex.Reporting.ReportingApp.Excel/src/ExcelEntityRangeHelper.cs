/*
 * Implements the standard row and column growth and row deletion for output ranges on a worksheet.
 * Each operation seeds a MultipleCellArea with the range's own edge and hands it to the parent's
 * matching Around method, which can add more areas; the sheet then pushes or deletes them in one
 * call. The To methods run inside BeginExpand and EndExpand and first refresh the ranges past the
 * change point. InnerUpdateRange refreshes a range and its group children after cells move.
 */
namespace JaldaRex.Reporting.ReportingApp.Excel
{
	using Commons;
	using Garvovex.Cells.Wrapper;
	using static System.Math;

	public static class ExcelEntityRangeHelper
	{
		public static bool InnerStandardDeleteRows(this ExcelEntityRange<IWrappedWorksheet, AsposeRange> obj, int Index, int RowCount, ref ExcelEntitySheet Sheet, ref MultipleCellArea MCellArea, ref CellRect Area)
		{
			var result = false;
			Area = MCellArea.Add();
			// The area starts one row below Index and ends at Index, so it holds no rows unless
			// GetDeletionEffectedArea moves its end row.
			Area.CopyFrom(new CellRect(AbsoluteValues: true, Index + 1, obj.OutputRange.StartColumn, Index, obj.OutputRange.EndColumn));
			Sheet = obj.ParentSheetEx();
			result = obj.Parent.GetDeletionEffectedArea(ref MCellArea, ref Area.EndRow, ref Area.StartColumn, ref Area.EndColumn);
			if (result)
				Sheet.OutputSheet.Cells.DeleteRows(Index - RowCount + 1, RowCount, updateReference: true);
			return result;
		}

		public static void InnerExpandColumnsTo(this ExcelEntityRange<IWrappedWorksheet, AsposeRange> obj, int Index, int TotalColumns)
		{
			var QSheet = obj.ParentSheetEx();
			QSheet.BeginExpand();
			try
			{
				QSheet.UpdateRangeAfterCol(Min(obj.OutputRange.EndColumn, Index));
				// Read after the update call; e.g. EndColumn 5 with TotalColumns 8 adds 3 columns,
				// while a total at or below the end adds none.
				var ColsToExpand = TotalColumns - obj.OutputRange.EndColumn;
				if (ColsToExpand > 0)
					obj.ExpandColumns(Index, ColsToExpand);
			}
			finally
			{
				QSheet.EndExpand();
			}
		}

		public static void InnerExpandRowsTo(this ExcelEntityRange<IWrappedWorksheet, AsposeRange> obj, int Index, int TotalRows)
		{
			var QSheet = obj.ParentSheetEx();
			QSheet.BeginExpand();
			try
			{
				QSheet.UpdateRangeAfterRow(Min(obj.OutputRange.EndRow, Index));
				// Unlike columns, rows can shrink: EndRow 7 with TotalRows 4 gives -3 and deletes
				// 3 rows from Index; a difference of 0 still calls ExpandRows.
				var RowsToExpand = TotalRows - obj.OutputRange.EndRow;
				if (RowsToExpand >= 0)
					obj.ExpandRows(Index, RowsToExpand);
				else if (RowsToExpand < 0)
					obj.DeleteRows(obj, Index, -RowsToExpand);
			}
			finally
			{
				QSheet.EndExpand();
			}
		}

		public static void InnerUpdateRange(this ExcelEntityRange<IWrappedWorksheet, AsposeRange> obj, int AfterRow, int AfterCol)
		{
			// int.MaxValue means no limit on that axis. With AfterRow 10 and AfterCol
			// int.MaxValue, a range ending at row 12 is refreshed along with its children, while
			// one ending at row 9 is left alone and its children are not checked.
			if ((AfterRow < int.MaxValue && obj.OutputRange.EndRow >= AfterRow) || (AfterCol < int.MaxValue && obj.OutputRange.EndColumn >= AfterCol))
			{
				obj.RefreshRange();
				if (obj is ExcelEntityRangeGroup<IWrappedWorksheet, AsposeRange> Ent)
					foreach (var cur in Ent.Tags)
						if (cur is ExcelEntityRange<IWrappedWorksheet, AsposeRange> Ent2)
							Ent2.InnerUpdateRange(AfterRow, AfterCol);
			}
		}

		public static void StandardExpandColumns(this ExcelEntityRange<IWrappedWorksheet, AsposeRange> obj, int Index, int ColumnCount)
		{
			var ColsToExpand = ColumnCount;
			var OutRange = obj.OutputRange;
			var MultipleCellArea = new MultipleCellArea();
			var Area = MultipleCellArea.Add();
			// The seed area is the single column right of the range, spanning its rows; all areas
			// are then pushed right by ColumnCount.
			Area.CopyFrom(new CellRect(AbsoluteValues: true, OutRange.StartRow, OutRange.EndColumn + 1, OutRange.EndRow, OutRange.EndColumn + 1));
			obj.Parent.ExpandColumnsAround(ColsToExpand, ref MultipleCellArea, ref Area.StartRow, ref Area.EndRow);
			MultipleCellArea.PushRightBy(OutRange.Worksheet, ColsToExpand, IfJustOneAreaUseColumnExpansion: true);
		}

		public static void StandardExpandRows(this ExcelEntityRange<IWrappedWorksheet, AsposeRange> obj, int Index, int RowCount, bool ReplaceRowWithParentRow = false)
		{
			// The problem: This function pushes the rows down which has been added above by its parent.
			//              e.g. a subtotal group might begin with a chart, it will only work correct if the child line table has more lines than the chart has.

			var MultipleCellArea = new MultipleCellArea();
			var RowsToExpand = RowCount;
			var OutRange = obj.OutputRange;
			// Clamps Index into the range's rows plus the row below: with rows 5 to 9, Index 3
			// gives 5, Index 7 gives 7 and Index 20 gives 10.
			var ColStart = Max(OutRange.StartRow, Min(OutRange.EndRow + 1, Index));
			var Area = MultipleCellArea.Add();
			Area.CopyFrom(new CellRect(AbsoluteValues: true, ColStart, OutRange.Column, ColStart, OutRange.EndColumn));
			var ExpansionRow = ColStart;
			obj.Parent.ExpandRowsAround(RowsToExpand, ref MultipleCellArea, ref ExpansionRow, ref Area.StartColumn, ref Area.EndColumn);
			// When the parent moved the expansion row, the seed row becomes the largest of
			// StartRow, Index and that row.
			if (ReplaceRowWithParentRow && ColStart != ExpansionRow)
			{
				Area.StartRow = Max(Max(OutRange.StartRow, Index), ExpansionRow);
				Area.EndRow = Area.StartRow;
			}
			MultipleCellArea.PushDownBy(OutRange.Worksheet, RowsToExpand, IfJustOneAreaUseRowExpansion: true);
		}

		public static void StandardExpandColumnsAround(this ExcelEntityRange<IWrappedWorksheet, AsposeRange> obj, int ColCount, ref MultipleCellArea MCellArea, ref int ChildStartRow, ref int ChildEndRow)
		{
			var ColsToExpand = ColCount;
			var UsedOutputRange = obj.ParentSheetEx().UsedOutputRange;

			var Area = MCellArea.Add();
			var Area2 = MCellArea.Add();
			// Insert data to ColumnArea
			Area.CopyFrom(new CellRect(AbsoluteValues: true, 0, obj.OutputRange.EndColumn + 1, ChildStartRow - 1, obj.OutputRange.EndColumn + 1));
			// Covers the same column from below the child down to the sheet's last used row, so
			// together the two areas skip the child's rows.
			Area2.CopyFrom(new CellRect(AbsoluteValues: true, ChildEndRow + 1, obj.OutputRange.EndColumn + 1, UsedOutputRange.EndRow, obj.OutputRange.EndColumn + 1));

			obj.Parent.ExpandColumnsAround(ColsToExpand, ref MCellArea, ref Area.StartRow, ref Area2.EndRow);
		}

		public static void StandardExpandRowsAround(this ExcelEntityRange<IWrappedWorksheet, AsposeRange> obj, int RowCount, ref MultipleCellArea MCellArea, ref int ChildStartColumn, ref int ChildEndColumn)
		{
			// Overwrites the caller's column bounds with this range's columns, so the caller's
			// area spans this range's width.
			ChildStartColumn = obj.OutputRange.StartColumn;
			ChildEndColumn = obj.OutputRange.EndColumn;

			// Insert data to RowArea
			var RowIndex = obj.OutputRange.EndRow + 1;
			obj.Parent.ExpandRowsAround(RowCount, ref MCellArea, ref RowIndex, ref ChildStartColumn, ref ChildEndColumn);
		}

		public static bool StandardDeleteRows(this ExcelEntityRange<IWrappedWorksheet, AsposeRange> obj, int Index, int RowCount)
		{
			ExcelEntitySheet QSheet = null;
			var MCellArea = new MultipleCellArea();
			CellRect Area = null;
			// An Index of -1 means no row; the short-circuit returns false without touching the
			// sheet.
			return Index > -1 && InnerStandardDeleteRows(obj, Index, RowCount, ref QSheet, ref MCellArea, ref Area);
		}

		public static bool StandardDeleteRows(this ExcelEntityRange<IWrappedWorksheet, AsposeRange> obj, int Index, int RowCount, out int MovedRows)
		{
			// Returns True if the line can be (or has been) fully deleted
			ExcelEntitySheet QSheet = null;
			var MCellArea = new MultipleCellArea();
			CellRect Area = null;
			MovedRows = 0;
			var result = false;
			if (Index > -1)
			{
				result = InnerStandardDeleteRows(obj, Index, RowCount, ref QSheet, ref MCellArea, ref Area);
				if (result == false)
				{
					// If the rows cannot be fully deleted, all RowCount rows are reported as
					// moved. The affected area, if it has rows, is shifted up to start at Index -
					// RowCount + 1, e.g. row 8 for Index 10 and RowCount 3.
					MovedRows = RowCount;
					if (Area.RowCount > 0)
					{
						var t = new AsposeRange(QSheet.OutputSheet, Area);
						QSheet.BeginExpand();
						try
						{
							var TargetRow = Index - RowCount + 1;
							QSheet.UpdateRangeAfterRow(TargetRow - 1);
							QSheet.ShiftRangeToRow(t, TargetRow);
						}
						finally
						{
							QSheet.EndExpand();
						}
					}
				}
			}

			return result;
		}
	}
}
