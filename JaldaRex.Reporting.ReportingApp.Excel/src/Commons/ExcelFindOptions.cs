/*
 * Abstract cell-search cursor: call FindFirst, then read Cell and call FindNext until EOF reports
 * true.
 */
namespace JaldaRex.Reporting.ReportingApp.Excel.Commons
{
	public abstract class ExcelFindOptions<S>
	{

		public abstract void FindFirst();
		public abstract void FindNext();

		public abstract ExcelCell GetCell();

		public ExcelCell Cell
		{
			get { return GetCell(); }
		}

		public abstract bool EOF();
	}
}
