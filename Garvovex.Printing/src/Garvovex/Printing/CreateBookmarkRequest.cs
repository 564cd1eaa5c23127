namespace Garvovex.Printing
{
    /// <summary>
    /// Store the current selections as the bookmark BookmarkId.
    /// </summary>
    public partial class CreateBookmarkRequest : IFilterRequest
    {
        public CreateBookmarkRequest(string bookmarkId)
        {
            BookmarkId = bookmarkId;
        }

        public string BookmarkId { get; }
    }
}
