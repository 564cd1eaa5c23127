/*
 * Applies a bookmark by id and maps the boolean result to an applied or unapplied filter response.
 */
namespace Engine.Navigator.SelneTro.SDK.Resolvers.Filters
{
    using global::Garvovex.Engine;
    using global::Garvovex.Printing;

    internal class ApplyBookmarkRequestResolver : BaseFilterRequestResolver<ApplyBookmarkRequest>
    {
        protected override IFilterResponse Resolve(SenseApp doc, ApplyBookmarkRequest request)
        {
            bool applied = doc.App.ApplyGenericBookmark(request.BookmarkId);

            if (applied) return new AppliedFilterResponse();
            else return new UnappliedFilterResponse();
        }
    }
}
