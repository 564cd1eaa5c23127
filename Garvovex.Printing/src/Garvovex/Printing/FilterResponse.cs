namespace Garvovex.Printing
{
    /// <summary>
    /// A filter response that says neither applied nor unapplied: the request was carried out.
    /// </summary>
    public partial class FilterResponse : IFilterResponse
    {
    }
}
