namespace Garvovex.Printing
{
    /// <summary>
    /// Clear every selection.
    /// </summary>
    public partial class ClearAllSelectionsRequest : IFilterRequest
    {
    }
}
