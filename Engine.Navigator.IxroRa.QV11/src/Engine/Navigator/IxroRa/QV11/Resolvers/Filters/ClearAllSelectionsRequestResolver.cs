/*
 * Handles a clear-all request by clearing the document's selections, then reports the filter as
 * applied.
 */
using Garvovex.Printing;

namespace Engine.Navigator.IxroRa.QV11.Resolvers.Filters
{
	internal class ClearAllSelectionsRequestResolver : BaseFilterRequestResolver<ClearAllSelectionsRequest>
	{
		protected override IFilterResponse Resolve(IxroRaDocument doc, ClearAllSelectionsRequest request)
		{
			doc.ClearSelections();

			return new AppliedFilterResponse();
		}
	}
}
