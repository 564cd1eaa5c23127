namespace Garvovex.Printing
{
    /// <summary>
    /// A change of selections that a content navigator makes before it reads content.
    /// </summary>
    public partial interface IFilterRequest
    {
    }
}
