namespace Garvovex.Printing
{
    /// <summary>
    /// Clear the selection of one field.
    /// </summary>
    public partial class ClearFieldSelectionRequest : IFilterRequest
    {
    }
}
