/*
 * Wraps a list box sheet object, and all of its behaviour comes from the base class.
 */
namespace Engine.Navigator.IxroRa.QV11
{
	using Garvovex.IxroRa11;

	partial class IxroRaSheetObject
	{
		public class ListBox : BaseSheetObject<global::Garvovex.IxroRa11.ListBox, IxroRaSheetObject.ListBox>
		{
			public ListBox(IxroRaDocument ixroRaDocument, string sheetObjectId, global::Garvovex.IxroRa11.ListBox listBox)
				: base(ixroRaDocument, sheetObjectId, listBox)
			{
			}
		}
	}
}
