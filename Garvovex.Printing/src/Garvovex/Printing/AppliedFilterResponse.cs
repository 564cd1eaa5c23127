namespace Garvovex.Printing
{
    /// <summary>
    /// The selections were made.
    /// </summary>
    public partial class AppliedFilterResponse : IFilterResponse
    {
    }
}
