namespace Garvovex.Printing
{
    /// <summary>
    /// Change nothing.
    /// </summary>
    public partial class ApplyVoidRequest : IFilterRequest
    {
    }
}
