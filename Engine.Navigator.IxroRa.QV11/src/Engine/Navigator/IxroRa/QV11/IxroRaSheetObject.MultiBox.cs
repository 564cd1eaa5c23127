/*
 * Wraps a multi box sheet object, and all of its behaviour comes from BaseSheetObject.
 */
using Engine.Navigator.IxroRa.QV11.InternalModel;

namespace Engine.Navigator.IxroRa.QV11
{
	using Garvovex.IxroRa11;
	using Garvovex.Reporting.Common;
	
	partial class IxroRaSheetObject
	{
		public class MultiBox : BaseSheetObject<global::Garvovex.IxroRa11.MultiBox, IxroRaSheetObject.MultiBox>
		{
			public MultiBox(IxroRaDocument ixroRaDocument, string sheetObjectId, global::Garvovex.IxroRa11.MultiBox multiBox)
				: base(ixroRaDocument, sheetObjectId, multiBox)
			{
			}
		}
	}
}
