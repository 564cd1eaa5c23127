/*
 * Applies a bookmark as a filter. Document-level bookmarks are applied directly. For any other
 * bookmark, the current state is first saved in a new bookmark, which is reapplied if a bookmarked
 * field ends up without selections or if applying throws.
 */
using System;
using System.Linq;
using Garvovex.Printing;

namespace Engine.Navigator.IxroRa.QV11.Resolvers.Filters {
	class ApplyBookmarkRequestResolver : BaseFilterRequestResolver<ApplyBookmarkRequest> {
		protected override IFilterResponse Resolve(IxroRaDocument doc, ApplyBookmarkRequest request) {
			IxroRaBookmark bookmark = doc.GetBookmark(request.BookmarkId);
			if (bookmark == null) {
				// A bookmark that cannot be found is invalidated and reported as unapplied.
				doc.InvalidateBookmark(request.BookmarkId);
				return new UnappliedFilterResponse();
			}

			if (bookmark.ObjectLocation == IxroRaObjectLocation.Document) {
				bookmark.Apply();
				return new AppliedFilterResponse();
			}

			var undoBookmark = doc.CreateBookmark(Guid.NewGuid().ToString("N"), true);

			try {
				bookmark.Apply();
				var fields = bookmark.Fields;
				if (fields.Any(@field => !@field.GetHasSelectionsFromBackend())) {
					undoBookmark.Apply();
					return new UnappliedFilterResponse();
				}
			}
			catch {
				undoBookmark.Apply();
				throw;
			}

			return new AppliedFilterResponse();
		}
	}
}
