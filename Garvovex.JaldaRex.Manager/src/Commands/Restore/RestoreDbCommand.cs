/*
 * Replaces the target PostgreSQL database with the dump from the extracted backup. For an existing
 * database it first reads the License rows through a freshly built session factory. It then
 * terminates other connections and drops the database with psql. It then creates a new database
 * and runs pg_restore on the dump. Finally it clears the Npgsql pools, rebuilds the session
 * factory and saves the licenses back. License rows therefore outlast the restore, even though the
 * backup dump left out that table's data. Undo does nothing.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using NHibernate.Linq;
using Npgsql;

using Garvovex.JaldaRex.Common.Configuration;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.Repo.Utils;

namespace Garvovex.JaldaRex.Manager.Commands.Restore
{
    public class RestoreDbCommand : ICommand<RestoreCommandContext>
    {
        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(RestoreDbCommand));
        private static readonly string PgRestoreExeName = "pg_restore" + (System.Environment.OSVersion.Platform == System.PlatformID.Unix ? "" : ".exe");
        private static readonly string PsqlExeName = "psql" + (System.Environment.OSVersion.Platform == System.PlatformID.Unix ? "" : ".exe");

        private readonly string _database;
        private readonly bool _isNewDb;
        private readonly string _host;
        private readonly string _password;
        private readonly int _port;
        private readonly ISessionManager _sessionManager;
        private readonly string _username;
        private readonly ProcessUtils _utils;


        public RestoreDbCommand(ISessionManager sessionManager, ProcessUtils utils, string host, int port,
            string database, string username, string password, bool isNewDb)
        {
            _sessionManager = sessionManager;
            _utils = utils;
            _host = host;
            _port = port;
            _database = database;
            _username = username;
            _password = password;
            _isNewDb = isNewDb;
        }

        public bool Do(RestoreCommandContext context)
        {
            var tmpDir = new DirectoryInfo(context.TmpFolder);
            if (!tmpDir.Exists)
            {
                var message =
                    string.Format("The temporary file directory {0} does not exist", tmpDir.FullName);
                _log.Fatal(message);
                throw new InstallationException(message);
            }

            // GetFiles searches only the top level of the folder, so the Guid-named copies in the
            // "files" subfolder are never matched.
            var fi = tmpDir.GetFiles("jaldarexbackup*").FirstOrDefault();
            if (fi == null)
            {
                var message = "The database dump file does not exist";
                _log.Fatal(message);
                throw new InstallationException(message);
            }

            // Both psql and pg_restore get the password this way, so neither prompts for it.
            var envVars = new Dictionary<string, string> {{"PGPASSWORD", _password}};

            var licenses = new List<License>();
            // For a new database there is nothing to keep or drop, so steps 1 and 2 are skipped
            // and the license list stays empty.
            if (!_isNewDb)
            {
                // Saving License for later. The restore point's cleanup closed the session
                // factory, so the licences are read through a new one.
                _sessionManager.RefreshSessionFactory(() =>
                    NHibernateUtils.CreateNHibernateSessionFactory(_host, _port, _username, _password, _database));
                // GetLicenses only logs its errors, so an unreadable license table gives an empty
                // list rather than stopping the restore.
                licenses = GetLicenses();

                // 1. Stop any connection to the target database
                var sqlCommand =
                       "SELECT pg_terminate_backend(pid) FROM pg_stat_activity WHERE pid <> pg_backend_pid( ) AND datname = @dbname;";
                // The call passes no target database. Other sessions on the target would block the
                // DROP DATABASE below, and pg_backend_pid keeps this command's own connection
                // alive.
                NHibernateUtils.ExecuteCmd(sqlCommand, _host, _port, _username, _password, c =>
                {
                    // The database name is bound as a parameter rather than spliced into the SQL
                    // text.
                    c.Parameters.AddWithValue("dbname", _database);
                    return c.ExecuteNonQuery();
                });
                _log.DebugFormat("All active connections to database {0} have been released", _database);

                // 2. Drop the existing database
                var psqlPath = _utils.ResolveExePath(_log, context.PgFolder, PsqlExeName);

                // This connects to the postgres database, because a database cannot be dropped
                // while connected to it. With database d the SQL is DROP DATABASE IF EXISTS "d";
                // the escaped quotes keep mixed-case names intact.
                var dropArgs = string.Format("-U {0} -h {1} -p {2} -d postgres -c \"DROP DATABASE IF EXISTS \\\"{3}\\\";\"",
                                           _username, _host, _port, _database);

                _utils.LaunchProcessWithThrowException(_log, psqlPath, dropArgs, envVars);

                _log.InfoFormat("The existing database {0} was dropped", _database);
            }

            // 3. Create new database and initialize tables
            if (!NHibernateUtils.CreateNewDb(_host, _port, _username, _password, _database))
            {
                var message = string.Format("Could not create the new database {0}", _database);
                _log.Fatal(message);
                throw new InstallationException(message);
            }

            _log.InfoFormat("A new database {0} was created", _database);

            // 4. Restore from the dump
            var pgRestorePath = _utils.ResolveExePath(_log, context.PgFolder, PgRestoreExeName);
            context.TmpDumpFilePath = fi.FullName;
            // For example, user u, host h, port 5432 and database d give -U u -h h -p 5432 -d d
            // "<dump path>", which reads the custom-format dump written by pg_dump -F c.
            var args = string.Format("-U {0} -h {1} -p {2} -d {3} \"{4}\"", _username, _host, _port, _database,
                                     context.TmpDumpFilePath);

            _utils.LaunchProcessWithThrowException(_log, pgRestorePath, args, envVars);

            _log.InfoFormat("Database successfully restored from file: {0}", context.TmpDumpFilePath);

            // The factory is rebuilt so that later sessions connect to the recreated database
            // instead of the dropped one; pooled connections to the dropped one were terminated.
            NpgsqlConnection.ClearAllPools();
            _sessionManager.RefreshSessionFactory(() =>
                NHibernateUtils.CreateNHibernateSessionFactory(_host, _port, _username, _password, _database));

            _log.DebugFormat("SessionFactory successfully refreshed after backup");

            // The licenses are saved through the refreshed factory into the new database, whose
            // license table came back empty because the dump left out that data.
            SetLicenses(licenses);

            return true;
        }

        public bool Undo(RestoreCommandContext context)
        {
            return true;
        }

        /// <summary>
        /// If the query throws, the error is logged at debug level and an empty list is returned.
        /// </summary>
        private List<License> GetLicenses()
        {
            var licenses = new List<License>();
            try
            {
                licenses = _sessionManager.WithSession(s => s.Query<License>().ToList());
            }
            catch (Exception ex)
            {
                _log.Debug("Could not retrieve license data", ex);
            }

            return licenses;
        }

        /// <summary>
        /// Every license is saved within one WithSession call. Any exception is logged as an error
        /// and swallowed, so Do still returns true.
        /// </summary>
        private void SetLicenses(List<License> licenses)
        {
            try
            {
                _sessionManager.WithSession(s =>
                {
                    licenses.ForEach(l => s.Save(l));
                });
            }
            catch (Exception ex)
            {
                _log.Error("Error trying to restore license data", ex);
            }
        }
    }
}
