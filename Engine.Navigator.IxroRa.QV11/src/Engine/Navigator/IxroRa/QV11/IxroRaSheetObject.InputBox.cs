/*
 * Wraps an input box sheet object, and all of its behaviour comes from BaseSheetObject.
 */
using Engine.Navigator.IxroRa.QV11.InternalModel;

namespace Engine.Navigator.IxroRa.QV11
{
	using Garvovex.IxroRa11;
	using Garvovex.Reporting.Common;

	partial class IxroRaSheetObject
	{
		public class InputBox : BaseSheetObject<global::Garvovex.IxroRa11.InputBox, IxroRaSheetObject.InputBox>
		{
			public InputBox(IxroRaDocument ixroRaDocument, string sheetObjectId, global::Garvovex.IxroRa11.InputBox inputBox)
				: base(ixroRaDocument, sheetObjectId, inputBox)
			{
			}
		}
	}
}
