using Engine.Navigator.IxroRa.QV11.InternalModel;

namespace Engine.Navigator.IxroRa.QV11
{
	using Garvovex.IxroRa11;
	using Garvovex.Reporting.Common;
	
	partial class IxroRaSheetObject
	{
		/// <summary>
		/// Wraps a search object sheet object using only base behaviour, and marks it with
		/// INotPrintableSomethingObject.
		/// </summary>
		public class SearchObject : BaseSheetObject<global::Garvovex.IxroRa11.SearchObject, IxroRaSheetObject.SearchObject>, INotPrintableSomethingObject
		{
			public SearchObject(IxroRaDocument ixroRaDocument, string sheetObjectId, global::Garvovex.IxroRa11.SearchObject searchObject)
				: base(ixroRaDocument, sheetObjectId, searchObject)
			{
			}
		}
	}
}
