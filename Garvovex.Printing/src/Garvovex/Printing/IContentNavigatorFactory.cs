namespace Garvovex.Printing
{
    /// <summary>
    /// Opens the content navigator for a connection string.
    /// </summary>
    public partial interface IContentNavigatorFactory
    {
        IContentNavigator Get(string connectionString);
    }
}
