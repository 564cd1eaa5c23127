/*
 * Computes a group's output range as the smallest rectangle enclosing the output ranges of its
 * range-typed child tags, placed on the parent sheet's output worksheet.
 */
using System;

using Garvovex.Cells.Wrapper;
using JaldaRex.Reporting.ReportingApp.Excel.Commons;

namespace JaldaRex.Reporting.ReportingApp.Excel {
	public abstract class ExcelEntityChildrenRange : ExcelEntityGroup {

		public ExcelEntityChildrenRange(IWrappedWorksheet ws) : base(ws) {
		}

		protected override AsposeRange InnerGetOutputRange() {
			// Bounds start inverted so the first range child sets all of them; children at rows
			// 3-5, columns 1-2 and rows 4-9, columns 0-1 give rows 3-9, columns 0-2.
			CellRect LRect = new CellRect(true, int.MaxValue, int.MaxValue, -1, -1);
			foreach (ExcelEntity LTag in Tags)
				if (LTag is ExcelEntityRange<IWrappedWorksheet, AsposeRange>) {
					LRect.StartRow = Math.Min(LRect.StartRow, ((ExcelEntityRange<IWrappedWorksheet, AsposeRange>)LTag).OutputRange.Row);
					LRect.StartColumn = Math.Min(LRect.StartColumn, ((ExcelEntityRange<IWrappedWorksheet, AsposeRange>)LTag).OutputRange.Column);
					LRect.EndRow = Math.Max(LRect.EndRow, ((ExcelEntityRange<IWrappedWorksheet, AsposeRange>)LTag).OutputRange.EndRow);
					LRect.EndColumn = Math.Max(LRect.EndColumn, ((ExcelEntityRange<IWrappedWorksheet, AsposeRange>)LTag).OutputRange.EndColumn);
				}
			ExcelEntitySheet LSheet = (ExcelEntitySheet)ParentSheet;
			// Without range children the start stays past the end, and a range at 0,0 is returned
			// instead.
			if ((LRect.StartRow <= LRect.EndRow) && (LRect.StartColumn <= LRect.EndColumn))
				return new AsposeRange(LSheet.OutputSheet, true, LRect.StartRow, LRect.StartColumn, LRect.EndRow, LRect.EndColumn);
			else
				return new AsposeRange(LSheet.OutputSheet, 0, 0, 0, 0);
		}

	}
}
