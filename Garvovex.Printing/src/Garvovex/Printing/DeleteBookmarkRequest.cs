/*
 * A filter request whose only state is the bookmark id passed in, stored unchanged, null included.
 */
namespace Garvovex.Printing
{
    /// <summary>
    /// Remove the bookmark BookmarkId.
    /// </summary>
    public partial class DeleteBookmarkRequest : IFilterRequest
    {
        public DeleteBookmarkRequest(string bookmarkId)
        {
            BookmarkId = bookmarkId;
        }

        public string BookmarkId { get; }
    }
}
