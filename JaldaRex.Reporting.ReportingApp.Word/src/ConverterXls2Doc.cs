using System.Drawing;
using Aspose.Cells;
using Aspose.Words;
using Aspose.Words.Tables;

namespace JaldaRex.Reporting.ReportingApp.Word
{
	using Cell = Aspose.Words.Tables.Cell;
	using Row = Aspose.Words.Tables.Row;

	/// <summary>
	/// Turns the first sheet of a BIFF export into a Word table: one row per sheet row and one cell
	/// per column up to the last cell with data, each holding the cell's displayed text with the
	/// sheet's font, fill, horizontal alignment and column width.
	/// </summary>
	internal class ConverterXls2Doc
	{
		private const double PointsPerPixel = 72.0 / 96.0;

		public Table gettable(Workbook workbook, Document document, bool wrapText)
		{
			Cells cells = workbook.Worksheets[0].Cells;
			Table table = new Table(document);

			int rowCount = cells.MaxDataRow + 1;
			int columnCount = cells.MaxDataColumn + 1;

			for (int r = 0; r < rowCount; r++)
			{
				Row row = table.AppendChild(new Row(document));
				for (int c = 0; c < columnCount; c++)
				{
					Aspose.Cells.Cell source = cells[r, c];
					Style style = source.GetStyle();

					Cell cell = row.AppendChild(new Cell(document));
					int widthPixel = cells.GetColumnWidthPixel(c);
					if (widthPixel > 0)
						cell.CellFormat.Width = widthPixel * PointsPerPixel;
					cell.CellFormat.WrapText = wrapText;
					if (style.Pattern != BackgroundType.None && !style.ForegroundColor.IsEmpty && style.ForegroundColor.ToArgb() != Color.White.ToArgb())
						cell.CellFormat.Shading.BackgroundPatternColor = style.ForegroundColor;

					Paragraph paragraph = cell.AppendChild(new Paragraph(document));
					paragraph.ParagraphFormat.Alignment = GetAlignment(style.HorizontalAlignment, source.Type);

					string text = source.Value == null ? "" : source.DisplayStringValue;
					Run run = paragraph.AppendChild(new Run(document, text.Replace("\r\n", "\n").Replace("\n", ControlChar.LineBreak)));
					ApplyFont(run.Font, style.Font);
				}
			}
			return table;
		}

		/// <summary>General alignment follows the value, as in the sheet: numbers and dates to the right.</summary>
		private static ParagraphAlignment GetAlignment(TextAlignmentType alignment, CellValueType type)
		{
			switch (alignment)
			{
				case TextAlignmentType.Center:
				case TextAlignmentType.CenterAcross:
					return ParagraphAlignment.Center;
				case TextAlignmentType.Right:
					return ParagraphAlignment.Right;
				case TextAlignmentType.Justify:
				case TextAlignmentType.Distributed:
					return ParagraphAlignment.Justify;
				case TextAlignmentType.General:
					return type == CellValueType.IsNumeric || type == CellValueType.IsDateTime ? ParagraphAlignment.Right : ParagraphAlignment.Left;
				default:
					return ParagraphAlignment.Left;
			}
		}

		private static void ApplyFont(Aspose.Words.Font target, Aspose.Cells.Font source)
		{
			if (!string.IsNullOrEmpty(source.Name))
				target.Name = source.Name;
			if (source.DoubleSize > 0)
				target.Size = source.DoubleSize;
			target.Bold = source.IsBold;
			target.Italic = source.IsItalic;
			target.StrikeThrough = source.IsStrikeout;
			if (source.Underline != FontUnderlineType.None)
				target.Underline = source.Underline == FontUnderlineType.Double || source.Underline == FontUnderlineType.DoubleAccounting ? Underline.Double : Underline.Single;
			if (!source.Color.IsEmpty && source.Color.ToArgb() != Color.Black.ToArgb())
				target.Color = source.Color;
		}
	}
}
