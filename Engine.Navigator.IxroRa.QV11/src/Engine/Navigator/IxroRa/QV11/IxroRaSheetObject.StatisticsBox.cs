/*
 * Wraps a statistics box sheet object, and all of its behaviour comes from the base class.
 */
namespace Engine.Navigator.IxroRa.QV11
{
	using Garvovex.IxroRa11;

	partial class IxroRaSheetObject
	{
		public class StatisticsBox : BaseSheetObject<global::Garvovex.IxroRa11.StatisticsBox, IxroRaSheetObject.StatisticsBox>
		{
			public StatisticsBox(IxroRaDocument ixroRaDocument, string sheetObjectId, global::Garvovex.IxroRa11.StatisticsBox statisticsBox)
				: base(ixroRaDocument, sheetObjectId, statisticsBox)
			{
			}
		}
	}
}
