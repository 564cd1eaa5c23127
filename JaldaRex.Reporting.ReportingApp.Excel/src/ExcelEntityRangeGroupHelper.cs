/*
 * Extension helpers on range groups that order pending row deletions and refresh the child ranges.
 */
namespace JaldaRex.Reporting.ReportingApp.Excel
{
	using System.Linq;
	using System.Collections.Generic;
	using Commons;
	using Garvovex.Cells.Wrapper;

	public static class ExcelEntityRangeGroupHelper
	{
		public static List<ExcelEntity> GetMissingDeletionTags(this ExcelEntityRangeGroup<IWrappedWorksheet, AsposeRange> self)
		{
			// Sorted by descending delete row, e.g. 3, 8, 5 becomes 8, 5, 3, so deleting in list
			// order never shifts a row still waiting.
			return self.Tags.Where(t => t.GetDeleteRowIndex() > -1).OrderBy(t => -t.GetDeleteRowIndex()).ToList();
		}

		public static void ContainedRefreshRange(this ExcelEntityRangeGroup<IWrappedWorksheet, AsposeRange> self)
		{
			foreach (var cur in self.Tags)
				if (cur is ExcelEntityRange<IWrappedWorksheet, AsposeRange> rg)
					rg.RefreshRange();
		}
	}
}
