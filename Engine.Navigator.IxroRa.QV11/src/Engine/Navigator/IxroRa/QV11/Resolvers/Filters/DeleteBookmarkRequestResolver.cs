/*
 * Deletes the document bookmark with the request's id if one exists, ignores unknown ids, and
 * returns a plain FilterResponse either way.
 */
using Garvovex.Printing;

namespace Engine.Navigator.IxroRa.QV11.Resolvers.Filters
{
	internal class DeleteBookmarkRequestResolver : BaseFilterRequestResolver<DeleteBookmarkRequest>
	{
		protected override IFilterResponse Resolve(IxroRaDocument doc, DeleteBookmarkRequest request)
		{
			var bookmark = doc.GetBookmark(request.BookmarkId);
			if (bookmark != null)
			{
				doc.DeleteBookmark(bookmark);
			}

			return new FilterResponse();
		}
	}
}
