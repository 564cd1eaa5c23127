/*
 * Dumps the PostgreSQL database to a .sql file by running the pg_dump executable from a given
 * folder. ExportDbToFile names the file after the database and the schema version that
 * UpgradeHelper read when it was built. It passes the connection settings as pg_dump arguments and
 * the password through the PGPASSWORD environment variable. Optional flags limit the dump to the
 * schema or to the data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Garvovex.JaldaRex.Common.Utils;

namespace Garvovex.JaldaRex.Repo.UpgradeDb
{
    public class ExportHelper
    {
        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(ExportHelper));

        /// <summary>
        /// Resolves to pg_dump on Unix and to pg_dump.exe on any other platform value.
        /// </summary>
        private static readonly string PgDumpExeName = "pg_dump" + (System.Environment.OSVersion.Platform == System.PlatformID.Unix ? "" : ".exe");

        private readonly ProcessUtils _processUtils;

        private readonly UpgradeHelper _upgradeHelper;

        private readonly string _host;

        private readonly int _port;

        private readonly string _username;

        private readonly string _password;

        private readonly string _database;

        private readonly string _rootFolderPath;

        private readonly string _pgFolder;

        public ExportHelper(UpgradeHelper upgradeHelper,
            string host,
            int port,
            string username,
            string password,
            string database,
            string rootFolderPath,
            string pgFolder)
        {
            _processUtils = new ProcessUtils();

            _upgradeHelper = upgradeHelper;

            _host = host;

            _port = port;

            _database = database;

            _username = username;

            _password = password;

            _rootFolderPath = rootFolderPath;

            _pgFolder = pgFolder;
        }

        public void ExportDbToFile(bool schemaOnly = false, bool dataOnly = false)
        {
            try
            {
                var dbVersion = _upgradeHelper.GetDbVersion();

                var fileName = $@"{_rootFolderPath}{Path.DirectorySeparatorChar}{_database}_v{dbVersion}.sql";

                var pgDumpPath = _processUtils.ResolveExePath(_log, _pgFolder, PgDumpExeName);

                var environmentVariables = new Dictionary<string, string>()
                {
                    { "PGPASSWORD", _password }
                };

                // Username, host and database are each wrapped in double quotes after QuoteSafe
                // strips any double quote inside them, so a value cannot end its quoted argument
                // early; the password never appears on the command line.
                var arguments = $@"-U ""{QuoteSafe(_username)}"" -h ""{QuoteSafe(_host)}"" -p {_port} -d ""{QuoteSafe(_database)}"" -f ""{fileName}""";

                if (schemaOnly)
                    arguments += " --schema-only";

                if (dataOnly)
                    arguments += " --data-only";

                _processUtils.LaunchProcessWithThrowException(_log, pgDumpPath, arguments, environmentVariables, int.MaxValue);

                _log.InfoFormat($@"The database schema has been successfully exported to: {fileName}.");
            }
            catch (Exception ex)
            {
                // Any failure here, including reading the version or resolving pg_dump, is logged
                // as fatal and rethrown as InvalidOperationException with the original as inner
                // exception.
                const string message = "Could not export the database schema.";

                _log.Fatal(message);

                throw new InvalidOperationException(message, ex);
            }
        }

        /// <summary>
        /// A null value stays null; a"b becomes ab.
        /// </summary>
        private static string QuoteSafe(string value) => value?.Replace("\"", string.Empty);
    }
}
