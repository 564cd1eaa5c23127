namespace Garvovex.Printing
{
    /// <summary>
    /// The selections could not be made: no data matches them.
    /// </summary>
    public partial class UnappliedFilterResponse : IFilterResponse
    {
    }
}
