namespace Garvovex.Printing
{
    /// <summary>
    /// A content request made for one node of a template tree.
    /// </summary>
    public partial interface IContentNodeRequest : IContentRequest
    {
    }
}
