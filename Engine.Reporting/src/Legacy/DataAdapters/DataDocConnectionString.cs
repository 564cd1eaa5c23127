using Garvovex.Printing;

namespace Engine.Reporting.Legacy.DataAdapters
{
    /// <summary>
    /// ConnectionString provides a way to decompose a string 'Connection String' as sent from client.
    /// </summary>
    internal class DataDocConnectionString : ConnectionString
    {
        /// <summary>
        /// The second base argument is always false for connection strings parsed here.
        /// </summary>
        public DataDocConnectionString(string connectionString) : base(connectionString, false)
        {
        }
    }
}
