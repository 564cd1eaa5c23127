/*
 * BookmarkId is fixed at construction, since the property is getter-only and has no setter.
 */
namespace Garvovex.Printing
{
    /// <summary>
    /// Apply the bookmark BookmarkId.
    /// </summary>
    public partial class ApplyBookmarkRequest : IFilterRequest
    {
        public ApplyBookmarkRequest(string bookmarkId)
        {
            BookmarkId = bookmarkId;
        }

        public string BookmarkId { get; }
    }
}
