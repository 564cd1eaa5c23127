/*
 * Creates a document bookmark under the request's bookmark id, passing true as the second
 * argument, and reports it applied.
 */
using Garvovex.Printing;

namespace Engine.Navigator.IxroRa.QV11.Resolvers.Filters
{
	internal class CreateBookmarkRequestResolver : BaseFilterRequestResolver<CreateBookmarkRequest>
	{
		protected override IFilterResponse Resolve(IxroRaDocument doc, CreateBookmarkRequest request)
		{
			doc.CreateBookmark(request.BookmarkId, true);

			return new AppliedFilterResponse();
		}
	}
}
