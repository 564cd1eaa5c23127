/*
 * Extension helpers on ExcelEntity for finding the next range in a row, deleting rows, and getting
 * the parent sheet as ExcelEntitySheet.
 */
namespace JaldaRex.Reporting.ReportingApp.Excel
{
	using Commons;
	using Garvovex.Cells.Wrapper;

	public static class ExcelEntityHelper
	{
		public static ExcelEntityRange<IWrappedWorksheet, AsposeRange> GetNextInRow(this ExcelEntity cur)
		{
			var k = 0;
			// Climbs the parent chain: where the entity is the last tag of a row, the search
			// continues one level up, and reaching the root returns null.
			for (; cur != null; cur = cur.Parent)
			{
				if (cur.Parent is ExcelEntityRow parent)
				{
					k = parent.Tags.IndexOf(cur);
					if (k < parent.Tags.Count - 1)
						return (ExcelEntityRange<IWrappedWorksheet, AsposeRange>)parent.Tags[k + 1];
				}
			}

			return null;
		}

		internal static int DeleteUndeletedRowsEx(this ExcelEntity ent, out int MovedRows)
		{
			return ent.DeleteUndeletedRows(out MovedRows, out var UnusedParams);
		}

		public static ExcelEntitySheet ParentSheetEx(this ExcelEntity ent) => (ExcelEntitySheet)ent.ParentSheet;
	}
}
