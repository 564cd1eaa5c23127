/*
 * Wraps a pivot table sheet object as a table whose row count comes from GetRowCount on the
 * wrapped object. It implements ITable and ICells but not IColumns.
 */
using Engine.Navigator.IxroRa.QV11.InternalModel;

namespace Engine.Navigator.IxroRa.QV11
{
	using Garvovex.IxroRa11;
	using Garvovex.Reporting.Common;

	partial class IxroRaSheetObject
	{
		public sealed class PivotTableBox : BaseGraphBasics<global::Garvovex.IxroRa11.PivotTableBox>, ITable, ICells, ITableSomethingObject
		{
			public PivotTableBox(IxroRaDocument ixroRaDocument, string sheetObjectId, global::Garvovex.IxroRa11.PivotTableBox pivotTableBox)
				: base(ixroRaDocument, sheetObjectId, pivotTableBox)
			{
			}

			protected override int RowCount
			{
				get
				{
					return SheetObject.GetRowCount();
				}
			}
		}
	}
}
