namespace Garvovex.Printing
{
    /// <summary>
    /// What a content navigator answers to an IFilterRequest.
    /// </summary>
    public partial interface IFilterResponse
    {
    }
}
