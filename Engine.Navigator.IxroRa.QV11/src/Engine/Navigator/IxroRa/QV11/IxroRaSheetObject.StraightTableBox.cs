/*
 * Presents a straight table sheet object as columns and cells. The column count comes from the
 * table info's column widths, and the row count from GetRowCount. Values are read at data-row
 * offsets from the first data cell row.
 */
using System.Collections.Generic;
using Engine.Navigator.IxroRa.QV11.InternalModel;

namespace Engine.Navigator.IxroRa.QV11
{
	using Garvovex.IxroRa11;
	using Garvovex.Reporting.Common;

	partial class IxroRaSheetObject
	{
		public sealed class StraightTableBox : BaseGraphBasics<global::Garvovex.IxroRa11.StraightTableBox>, ITable, IColumns, ICells, ITableSomethingObject
		{
			public StraightTableBox(IxroRaDocument ixroRaDocument, string sheetObjectId, global::Garvovex.IxroRa11.StraightTableBox straightTableBox)
				: base(ixroRaDocument, sheetObjectId, straightTableBox)
			{
			}

			protected override int GetColumnCount()
			{
				// When ColumnWidths is null, the count is 0.
				return ((object[]) SheetObject.GetTableInfo().ColumnWidths ?? new object[0]).Length;
			}

			protected override int RowCount
			{
				get
				{
					return SheetObject.GetRowCount();
				}
			}

			IEnumerable<IxroRaColumn> IColumns.GetAllColumns()
			{
				return GetAllColumns();
			}

			IEnumerable<IxroRaColumn> IColumns.GetCurrentColumnSet()
			{
				return GetCurrentColumnSet();
			}

			IIxroRaFieldValueList<Engine.Navigator.SolriRex.IxroRaFieldValue> IColumns.GetData(
				params IxroRaColumn[] columnSet)
			{
				return GetData(columnSet);
			}

			public Engine.Navigator.SolriRex.IxroRaFieldValue GetValue(IxroRaColumn column, int dataRow)
			{
				// Data row n reads cell row FirstDataRowCellIndex + n. A null cell gives null, a
				// numeric cell keeps its number and text, and any other cell keeps its text only.
				var cell = GetCell(FirstDataRowCellIndex + dataRow, column);
				return cell.IsNull
					? null
					: (cell.IsNum
						? new Engine.Navigator.SolriRex.IxroRaFieldValue(cell.Number, cell.Text)
						: new Engine.Navigator.SolriRex.IxroRaFieldValue(cell.Text));
			}

			protected override global::Garvovex.IxroRa11.IRCCell GetCell(int row, IxroRaColumn column)
			{
				return SheetObject.GetCell(row, column.CellColumnIndex);
			}
		}
	}
}
