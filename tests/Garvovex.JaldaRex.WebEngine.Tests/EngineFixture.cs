/*
 * Runs the web engine against a freshly made PostgreSQL database for tests, then removes both. The
 * constructor creates a uniquely named database and temp folder, passes them and the admin
 * credentials to Launcher, starts the engine through Starter on two loopback ports, and points an
 * HttpClient at the engine's port. Dispose undoes these steps in reverse order.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.EmptyDb;
using Garvovex.JaldaRex.Repo.Utils;
using Npgsql;

namespace Garvovex.JaldaRex.WebEngine.Tests
{
    /// <summary>
    /// The web engine started by its own Starter on 127.0.0.1 (free ports, proxies off) over a
    /// database of its own, made by EmptyDb on the local PostgreSQL (port 4992) and dropped at the end.
    /// </summary>
    public sealed class EngineFixture : IDisposable
    {
        const string PgHost = "localhost", PgUser = "postgres", PgPassword = "s3cr3t";
        const int PgPort = 4992;
        public const string AdminEmail = "admin@example.org", AdminPassword = "Adm1n-pass";

        /// <summary>
        /// Ten hex characters of a new GUID keep databases from concurrent fixtures apart; the same
        /// name is used for the temp folder.
        /// </summary>
        readonly string database = "jaldarex_test_" + Guid.NewGuid().ToString("N").Substring(0, 10);
        readonly string rootFolder;
        readonly Starter starter;

        public EngineFixture()
        {
            rootFolder = Path.Combine(Path.GetTempPath(), database);
            Directory.CreateDirectory(rootFolder);
            Launcher.Launch(PgHost, PgPort, PgUser, PgPassword, database, "Admin", AdminEmail, AdminPassword);

            int port = FreePort(), winAuthPort = FreePort();
            starter = new Starter(new NameValueCollection(), NPLogManager.GetLogger(typeof(EngineFixture)));
            starter.Start(new[]
            {
                "--host", "127.0.0.1", "--port", port.ToString(), "--win-auth-port", winAuthPort.ToString(),
                "--pg-host", PgHost, "--pg-port", PgPort.ToString(), "--pg-username", PgUser, "--pg-password", PgPassword,
                "--pg-database", database, "--filestorage-rootfolderpath", rootFolder,
                "--rabbitmq-username", "remote", "--rabbitmq-password", "remote",
                "--newsstand-proxy-off", "--newsstand-proxy-path", "none",
                "--webconsole-proxy-off", "--webconsole-proxy-path", "none",
            });
            Client = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/") };
        }

        public HttpClient Client { get; }
        public string Database => database;

        static int FreePort()
        {
            // Binding port 0 makes the OS pick an unused port, which is read back and then
            // released for the engine to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            Client.Dispose();
            starter.Stop();
            // Closes idle Npgsql connections this process still holds, so they don't keep the
            // database in use.
            NpgsqlConnection.ClearAllPools();
            // DROP DATABASE fails while other sessions are connected, so every backend on this
            // database except the current one is ended first.
            NHibernateUtils.ExecuteCmd("SELECT pg_terminate_backend(pid) FROM pg_stat_activity WHERE datname = @db AND pid <> pg_backend_pid()",
                PgHost, PgPort, PgUser, PgPassword, c => { c.Parameters.AddWithValue("db", database); return c.ExecuteNonQuery(); });
            // Identifiers can't be query parameters, so the name is quoted straight into the
            // command.
            NHibernateUtils.ExecuteCmd($"DROP DATABASE IF EXISTS \"{database}\"", PgHost, PgPort, PgUser, PgPassword, c => c.ExecuteNonQuery());
            // Recursive, so files the engine stored under the folder are removed as well.
            Directory.Delete(rootFolder, true);
        }
    }
}
