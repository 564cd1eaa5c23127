/*
 * Holds one qv_data_connection row between reading it and rewriting it as a connection string.
 */
namespace Garvovex.JaldaRex.Repo.UpgradeDb
{
    class DataConnectionParameters
    {
        public string Id { get; set; }
        public string Host { get; set; }
        public string Path { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
