/*
 * Rejects every clear field selection request by throwing NotSupportedException, because the
 * request names no field to clear.
 */
using Garvovex.Printing;

namespace Engine.Navigator.IxroRa.QV11.Resolvers.Filters
{
	internal class ClearFieldSelectionRequestResolver : BaseFilterRequestResolver<ClearFieldSelectionRequest>
	{
		protected override IFilterResponse Resolve(IxroRaDocument doc, ClearFieldSelectionRequest request)
		{
			throw new System.NotSupportedException("The clear field selection request names no field.");
		}
	}
}
