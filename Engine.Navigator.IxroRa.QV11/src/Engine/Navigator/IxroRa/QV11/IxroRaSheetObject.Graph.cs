/*
 * Presents a graph sheet object as a table. The column count comes from the table info's column
 * widths, and the row count from the object's rows. Cell values are read at data-row offsets, and
 * a total row or header suppression is never reported.
 */
using System.Collections.Generic;
using Engine.Navigator.IxroRa.QV11.InternalModel;

namespace Engine.Navigator.IxroRa.QV11
{
	using Garvovex.IxroRa11;
	using Garvovex.Reporting.Common;

	partial class IxroRaSheetObject
	{
		public sealed class Graph : BaseGraphBasics<global::Garvovex.IxroRa11.Graph>, IColumns, ITable, ICells, ITableSomethingObject
		{
			public Graph(IxroRaDocument ixroRaDocument, string sheetObjectId, global::Garvovex.IxroRa11.Graph graph)
				: base(ixroRaDocument, sheetObjectId, graph)
			{
			}

			protected override int GetColumnCount()
			{
				// When ColumnWidths is null, the count is 0.
				return ((object[]) SheetObject.GetTableInfo().ColumnWidths ?? new object[0]).Length;
			}

			public override bool ShowTotal
			{
				get
				{
					return false;
				}
			}

			public override bool SuppressHeader
			{
				get
				{
					return false;
				}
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
				// Data row 0 maps to cell row FirstDataRowCellIndex. A null cell gives null, a
				// numeric cell keeps both its number and its text, and any other cell keeps only
				// its text.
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
