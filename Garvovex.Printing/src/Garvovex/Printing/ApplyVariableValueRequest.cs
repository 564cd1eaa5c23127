namespace Garvovex.Printing
{
    /// <summary>
    /// Set the value of a document variable.
    /// </summary>
    public partial class ApplyVariableValueRequest : IFilterRequest
    {
    }
}
