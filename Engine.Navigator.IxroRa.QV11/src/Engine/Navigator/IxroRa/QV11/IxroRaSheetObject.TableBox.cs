/*
 * Wraps a table box sheet object as columns, table and cells. Settings changes go through the
 * object's own properties. Header suppression comes from the layout, and the row count comes from
 * GetRowCount. Column information is built by pairing each column layout with a column type read
 * from the database table info, one info per layout.
 */
using System;
using System.Linq;
using Garvovex.Reporting.Common;
using Garvovex.Reporting.Engine.Messages;
using Engine.Navigator.SolriRex;
using Engine.Navigator.IxroRa.QV11.InternalModel;

namespace Engine.Navigator.IxroRa.QV11
{
	using Garvovex.IxroRa11;
	using Garvovex.Reporting.Common;

	partial class IxroRaSheetObject
	{
		public partial class TableBox : BaseSheetObject<global::Garvovex.IxroRa11.TableBox, ITableBoxProperties, IxroRaSheetObject.TableBox>,
									   IColumns, ITable, ICells, ITableSomethingObject
		{
			public TableBox(IxroRaDocument ixroRaDocument, string sheetObjectId, global::Garvovex.IxroRa11.TableBox tableBox)
				: base(ixroRaDocument, sheetObjectId, tableBox)
			{
			}

			public override T ChangeSettings<T>(Action<global::Garvovex.IxroRa11.TableBox> modifySheetObject, Action<Func<ITableBoxProperties>> setProperties, Func<T> code)
			{
				// Forwards to the shared helper, supplying this table box together with its
				// GetProperties and SetProperties accessors.
				return ChangeSettings(modifySheetObject, setProperties, code, SheetObject, SheetObject.GetProperties, SheetObject.SetProperties);
			}

			protected override int GetColumnCount()
			{
				return ((object[]) SheetObject.GetTableInfo().ColumnWidths ?? new object[0]).Length;
			}

			public override bool SuppressHeader
			{
				get
				{
					// Reads the layout each time, so there is no cached value to invalidate.
					return SheetObject.GetProperties().Layout.SuppressHeader;
				}
			}

			protected override int RowCount
			{
				get
				{
					return SheetObject.GetRowCount();
				}
			}

			protected override IxroRaColumnInfo[][] GenerateColumnInfos()
			{
				// The result has one entry per column layout, so the number of layouts sets the
				// number of columns.
				var colLayouts = SheetObject.GetPropertiesEx().Layout.ColLayouts;
				var ncolumns = colLayouts.Count;

				var infos = SheetObject.DbGetTableInfo();
				var columnAttrs = infos.ColumnAttrs;
				// The database column types are padded with ncolumns default values so the Zip
				// below never runs short. For example, 3 layouts and 2 attributes give types t0,
				// t1 and then defaults, so the third layout gets the default type.
				var columnTypes = (from i in ParallelEnumerable.Range(0, columnAttrs.Count).AsOrdered() select columnAttrs[i].GetTypeEx().ToColumnType()).Concat(ParallelEnumerable.Repeat(default(ColumnType), ncolumns));

				// Each entry is a one-element array holding that layout, its type and its
				// position.
				return
					(from pair in colLayouts.AsParallel().AsOrdered().Select((colLayout, index) => new { colLayout, index }).Zip(columnTypes, (a, columnType) => new { a.colLayout, a.index, columnType })
					 select new IxroRaColumnInfo[]
								{
									 new IxroRaTableColLayoutInfo(this, pair.colLayout, pair.columnType, pair.index)
								}).ToArray();
			}
		}
	}
}
