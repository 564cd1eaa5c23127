namespace Garvovex.Printing
{
    /// <summary>
    /// Data a request carries through to its response, such as how often it has been retried.
    /// </summary>
    public partial class ContentReqestMetadata
    {
        public int RetriesAttempt { get; set; }
    }
}
