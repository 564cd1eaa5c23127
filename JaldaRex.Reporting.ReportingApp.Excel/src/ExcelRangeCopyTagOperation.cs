/*
 * Describes a range copy, holding the source range as a saved workbook stream plus its area and
 * sheet index rather than as a live range.
 */
using Aspose.Cells;
using Garvovex.Cells.Wrapper;
using System;
using System.IO;

namespace JaldaRex.Reporting.ReportingApp.Excel
{
	public struct ExcelRangeCopyTagOperation
	{
		CellRect SrcRangeArea;
		int SrcSheetIndex;
		Stream SrcRangeStream;
		public AsposeRange DestRange;
		public FormatConditionCollection[] FormatConditions;

		public bool JustFirstRow;
		public bool ExpandTable;
		public bool KeepSourceFormats;

		/// <summary>
		/// Each read reloads the whole workbook from the stream, so every read returns a range in a
		/// new workbook that reflects the source as it was when it was set.
		/// </summary>
		private IWrappedRange GetSourceRange()
		{
			if (SrcRangeStream != null)
			{
				SrcRangeStream.Position = 0L;
				Garvovex.Cells.Wrapper.Workbook Workbook = new Garvovex.Cells.Wrapper.Workbook(SrcRangeStream);
				// The range comes from the source worksheet of the reloaded workbook.
				return SrcRangeArea.GetRange(Workbook.Worksheets[SrcSheetIndex]).Range;
			}
			return null;
		}

		/// <summary>
		/// The entire source workbook is saved as xlsx, and any stream from an earlier value is
		/// disposed first. Copies of this struct share the same stream object.
		/// </summary>
		private void SetSourceRange(IWrappedRange Value)
		{
			if (SrcRangeStream != null)
			{
				SrcRangeStream.Dispose();
				SrcRangeStream = null;
			}
			AsposeRange AsposeRange = new AsposeRange(Value);
			SrcRangeArea = AsposeRange.CellArea;
			SrcSheetIndex = Value.Worksheet.Index;
			SrcRangeStream = new MemoryStream();
			Value.Worksheet.Workbook.Save(SrcRangeStream, SaveFormat.Xlsx);
			SrcRangeStream.Position = 0L;
		}

		public void Dispose()
		{
			if (SrcRangeStream != null)
				SrcRangeStream.Dispose();
		}

		public IWrappedRange SourceRange { get { return GetSourceRange(); } set { SetSourceRange(value); } }
	}
}
