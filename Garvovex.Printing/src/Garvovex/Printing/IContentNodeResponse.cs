namespace Garvovex.Printing
{
    /// <summary>
    /// The answer to an IContentNodeRequest.
    /// </summary>
    public partial interface IContentNodeResponse : IContentResponse
    {
    }
}
