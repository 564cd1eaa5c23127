/*
 * Wraps a line or arrow sheet object using only the base behaviour, and marks it with
 * INotPrintableSomethingObject.
 */
using Engine.Navigator.IxroRa.QV11.InternalModel;

namespace Engine.Navigator.IxroRa.QV11
{
	using Garvovex.IxroRa11;
	using Garvovex.Reporting.Common;
	
	partial class IxroRaSheetObject
	{
		public class LineArrow : BaseSheetObject<global::Garvovex.IxroRa11.LineArrow, IxroRaSheetObject.LineArrow>, INotPrintableSomethingObject
		{
			public LineArrow(IxroRaDocument ixroRaDocument, string sheetObjectId, global::Garvovex.IxroRa11.LineArrow lineArrow)
				: base(ixroRaDocument, sheetObjectId, lineArrow)
			{
			}
		}
	}
}
