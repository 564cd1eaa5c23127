/*
 * Turns one template cell's data into a spreadsheet file path for the Word column handling it
 * inherits. Export first tries a BIFF export of the cell itself. Otherwise it exports the whole
 * data grid, cuts the workbook down to the cell's row and reports the cell's column through
 * ColIndex. Headers and wrapping are always on, and both max-data overrides return zero.
 */
using Aspose.Cells;
using Aspose.Words;
using Aspose.Words.Tables;
using JaldaRex.Reporting.Interfaces;
using JaldaRex.Reporting.ReportingApp.Word.BaseTags;
using JaldaRex.Reporting.ReportingApp.Word.Properties;
using Telmerio.NET.DelphiInterop;

namespace JaldaRex.Reporting.ReportingApp.Word.Tags
{
	internal class WordCell : BaseWordColumn<ITemplateCell>
	{
		public WordCell(BaseWordObject Parent, ITemplateCell TemplateCell, Node TemplateNode, string TagName, int[] TagIndex) : base(Parent, TemplateCell, TemplateNode, TagName, TagIndex) 
		{
		}
		protected override bool GetShowHeader()
		{
			return true;
		}
		protected override bool GetKeepSourceFormats()
		{
			return Entity.KeepSourceFormats;
		}
		protected override bool GetWrapText()
		{
			return true;
		}
		/// <summary>
		/// ColIndex is set from the cell's column only on the grid-export path. A null result means
		/// there is nothing to render.
		/// </summary>
		protected override string Export(out int ColIndex)
		{
			ColIndex = 0;
			if (Entity.DataCell != null)
			{
				if (Entity.DataCell.UnknownIs<IExportToBiff>())
				{
					return Entity.DataCell.UnknownAs<IExportToBiff>().ExportToBiff();
				}
				if (Entity.DataCell.DataCells.UnknownIs<IExportToBiff>())
				{
					ColIndex = Entity.DataCell.Column;
					string text = Entity.DataCell.DataCells.UnknownAs<IExportToBiff>().ExportToBiff();
					if (!string.IsNullOrEmpty(text))
					{
						Workbook workbook = new Workbook(text);
						// Deleting the rows above the target shifts it to row 0. For example, Row
						// = 3 deletes rows 0–2.
						if (Entity.DataCell.Row > 0)
						{
							workbook.Worksheets[0].Cells.DeleteRows(0, Entity.DataCell.Row, true);
						}
						// Removing the MaxDataRow rows after row 0 leaves only the target row, and
						// the same file is overwritten with that single row.
						workbook.Worksheets[0].Cells.DeleteRows(1, workbook.Worksheets[0].Cells.MaxDataRow, true);
						workbook.Save(text);
						return text;
					}
				}
			}
			return null;
		}
		protected override int GetMaxDataRow(Workbook WB)
		{
			return 0;
		}
		protected override int GetMaxDataColumn(Workbook WB)
		{
			return 0;
		}
	}
}
