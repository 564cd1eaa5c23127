/*
 * Turns one worksheet into a set of sheets, one per dataset record. When the template entity is a
 * dataset, SetSheetEntity adds a page child tag. First clones the output sheet once per record and
 * stores the pages, and Next moves the output sheet to the next page, or to null past the end.
 * PrepareOutput first cuts formatted rows that extend far below the data, using a per-column
 * search of the last cell.
 */
using JaldaRex.Reporting.Interfaces;
using JaldaRex.Reporting.ReportingApp.Excel.Commons;
using Garvovex.Cells.Wrapper;
using System;
using System.Collections.Generic;
using System.Linq;
namespace JaldaRex.Reporting.ReportingApp.Excel
{
	public class ExcelSheetTag : ExcelEntitySheet, IExcelTag, ITagDataset, ITagTemplateEntity
	{
		ExcelSheetEntity FSheetEntity;
		IDataDataset FDataset;
		bool FFirstTime;
		IWrappedWorksheet[] FPageSheets;
		int FPageNo;
		ExcelSheetPageTag FFieldTag;


		public ExcelSheetTag(IWrappedWorksheet Sheet, ExcelSheetEntity Entity) : base(Sheet)
		{
			SetSheetEntity(Entity);
			FPageSheets = new IWrappedWorksheet[0];
			FPageNo = 0;
		}

		#region IEXCELTAG
		ExcelSheetEntity IExcelTag.SheetEntity { get { return GetSheetEntity(); } set { SetSheetEntity(value); } }
		protected virtual ExcelSheetEntity GetSheetEntity()
		{
			return FSheetEntity;
		}
		/// <summary>
		/// Any previous page tag is removed before its reference is replaced, so at most one page
		/// tag sits in Tags.
		/// </summary>
		protected virtual void SetSheetEntity(ExcelSheetEntity Value)
		{
			FSheetEntity = Value;
			Tags.Remove(FFieldTag);
			FFieldTag = null;
			ITemplateDataset DataItem;
			if (UnknownExExtensions.UnknownSupports<ITemplateDataset>(SheetEntity.TemplateEntity, out DataItem))
			{
				FDataset = DataItem.DataDataset;
				FFieldTag = new ExcelSheetPageTag(this);
				Tags.Add(FFieldTag);
			}
			else
				FDataset = null;
		}
		#endregion

		public override void PrepareOutput(IReportingFile Output)
		{
			base.PrepareOutput(Output);
			// Trims excess formatted rows, which would otherwise cause an Index Out of Range exception.
			TruncateExcessFormatting();
			FFirstTime = true;
			// FInited stays true only when the base set it and a dataset is bound.
			FInited = FInited && FDataset != null;
		}

		public override void Produce()
		{

		}
		#region ITAGTEMPLATEENTITY
		ITemplateEntity ITagTemplateEntity.TemplateEntity { get { return Get_TemplateEntity(); } }
		private ITemplateEntity Get_TemplateEntity()
		{
			return SheetEntity.TemplateEntity;
		}

		#endregion
		#region ITAGDATASET
		ITemplateEntity ITagDataset.TemplateEntity { get { return Get_TemplateEntity(); } }

		IDataDataset ITagDataset.Dataset { get { return FDataset; } }

		void ITagDataset.First(int RowCount)
		{
			Workbook wb = OutputSheet.Workbook;
			// With a positive count, the first call builds the pages. Example: a RowCount of 3
			// keeps the output sheet at index s and inserts copies at s+1 and s+2 with the same
			// sheet type.
			if (RowCount > 0)
			{
				if (FFirstTime)
				{
					FFirstTime = false;
					Array.Resize(ref FPageSheets, RowCount);
					if (RowCount > 0)
					{
						int StartIndex = OutputSheet.Index;
						Aspose.Cells.SheetType SheetType = OutputSheet.Type;
						FPageSheets[0] = OutputSheet;
						for (int zI = 1; zI < FPageSheets.Count(); zI++)
						{
							FPageSheets[zI] = wb.Worksheets.Insert(StartIndex + zI, SheetType);
							FPageSheets[zI].Copy(OutputSheet);
						}
					}
					else
					{
						int zI = wb.Worksheets.Count - 1;
						bool JustBefore = OutputSheet.Index < wb.Worksheets.ActiveSheetIndex;
						OutputSheet.MoveTo(zI);
						SetOutputSheet(null);
						wb.Worksheets.RemoveAt(zI);
						if (JustBefore)
							wb.Worksheets.ActiveSheetIndex = Math.Max(0, wb.Worksheets.ActiveSheetIndex - 1);
					}
				}
				FPageNo = 0;
				ClearOutputRangeCopyOps();
				ClearOutputCache();
				ExcelEntityRangeGroupHelper.ContainedRefreshRange(this);
			}
			else
			{
				// With no records the template sheet is removed. A blank sheet is added first when
				// it is the only sheet, so the workbook keeps at least one sheet.
				if (OutputSheet.Workbook.Worksheets.Count == 1)
				{
					OutputSheet.Workbook.Worksheets.Add();
				}
                OutputSheet.Workbook.Worksheets.RemoveAt(OutputSheet.Index);
			}
		}

		void ITagDataset.Next()
		{
			FPageNo++;
			if (FPageNo < FPageSheets.Count())
			{
				SetOutputSheet(FPageSheets[FPageNo]);
				ClearOutputRangeCopyOps();
				ClearOutputCache();
				ExcelEntityRangeGroupHelper.ContainedRefreshRange(this);
			}
			else
			{
				SetOutputSheet(null);
				ClearOutputRangeCopyOps();
			}

		}

		#endregion
		// Limits the number of formatted rows to:
		// 1: Maximum cells with data + 500k (excel max rows = 1048576)
		// 2: Average number of rows in columns with data
		private void TruncateExcessFormatting()
		{
			// numberRows is the allowed number of extra rows below the data, scaled so that extra
			// rows times columns stays within the cell budget.
			if (OutputSheet.Cells.MaxColumn < 1) return;
			int numberRows = Constants._MaxNAreaCells / OutputSheet.Cells.MaxColumn;
			if (OutputSheet.Cells.MaxRow - OutputSheet.Cells.MaxDataRow <= numberRows)
				return;
			int[] maxRowPerColumn = new int[OutputSheet.Cells.MaxColumn];
			// The first search starts midway between the last data row and the last formatted row.
			// Later searches start from the running average of the results so far.
			int startCol = (OutputSheet.Cells.MaxDataRow + 1 + OutputSheet.Cells.MaxRow) / 2;
			for (int colIndex = 0; colIndex < maxRowPerColumn.Length; colIndex++)
			{
				maxRowPerColumn[colIndex] = this.BinarySearch(colIndex, startCol);
				if (colIndex == 0)
					startCol = maxRowPerColumn[colIndex];
				else
					startCol = (startCol * colIndex + maxRowPerColumn[colIndex]) / (colIndex + 1);
			}
			int averageRow = maxRowPerColumn.Sum() / maxRowPerColumn.Length;
			int lastAllowedRow = OutputSheet.Cells.MaxDataRow + numberRows;
			if (System.Convert.ToInt32(averageRow) <= lastAllowedRow)
				return;
			// If some column already ends within the limit, the tallest columns are trimmed to
			// meet the cell budget, and rows are cut after the tallest remaining column.
			if (maxRowPerColumn.Min() <= lastAllowedRow)
			{
				this.CalculateIndexes(maxRowPerColumn);
				lastAllowedRow = maxRowPerColumn.Max();
			}
			OutputSheet.Cells.DeleteRows(lastAllowedRow + 1, OutputSheet.Cells.MaxRow - lastAllowedRow, true);
		}

		private int BinarySearch(int Column, int RunningAvg)
		{
			// The search assumes a column's cells below the data are contiguous. If there is no
			// cell just after the data, the result is the last data row; if the last row has a
			// cell, the result is that row. Otherwise the search bisects, keeping a cell at lo and
			// none at hi, with its first probe at the running average.
			int lo = OutputSheet.Cells.MaxDataRow + 1;
			int hi = OutputSheet.Cells.MaxRow;
			if (OutputSheet.Cells.GetCell(lo, Column) == null)
				return lo - 1;
			if (OutputSheet.Cells.GetCell(hi, Column) != null)
				return hi;
			int mid = RunningAvg;
			while (hi - lo > 1)
			{
				if (OutputSheet.Cells.GetCell(mid, Column) != null)
					lo = mid;
				else
					hi = mid;
				mid = (lo + hi) / 2;
			}
			return lo;
		}

		private void CalculateIndexes(int[] MaxRowPerColumn)
		{
			// excess is the total number of below-data rows across all columns, minus the cell
			// budget.
			int excess = MaxRowPerColumn.Sum() - Constants._MaxNAreaCells - OutputSheet.Cells.MaxDataRow * MaxRowPerColumn.Length;
			while (excess > 0)
			{
				int max1Freq = 0;
				int max2 = 0;
				int max1 = 0;
				// Each pass finds the largest value, how often it occurs, and the second largest.
				// Every column at the maximum is lowered to the second largest, or by less if that
				// would overshoot. Example: [10,10,6] with an excess of 5 lowers both 10s by
				// ceil(5/2)=3, giving [7,7,6] and ending the loop.
				foreach (int maxRow in MaxRowPerColumn)
				{
					if (maxRow > max1)
					{
						max2 = max1;
						max1 = maxRow;
						max1Freq = 1;
					}
					else if (maxRow == max1)
					{
						max1Freq++;
					}
					else if (maxRow > max2)
					{
						max2 = maxRow;
					}
				}
				int decrease = max1 - max2;
				if ((decrease * max1Freq) > excess)
					decrease = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(excess) / max1Freq));
				excess -= decrease * max1Freq;
				for (int i = 0; i < MaxRowPerColumn.Count(); i++)
					if (MaxRowPerColumn[i] == max1)
						MaxRowPerColumn[i] -= decrease;
			}
		}

		public ExcelSheetEntity SheetEntity
		{
			get
			{
				return GetSheetEntity();
			}
		}
	}
}
