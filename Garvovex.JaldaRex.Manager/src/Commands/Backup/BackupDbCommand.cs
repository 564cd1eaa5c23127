/*
 * Dumps the PostgreSQL database with pg_dump into the context's temporary dump path, in custom
 * format (-F c). The data of the license and cache_item tables is left out, while their
 * definitions are kept. The connection settings come through the constructor, and the password is
 * passed as PGPASSWORD rather than on the command line. ProcessUtils resolves and launches the
 * executable. Undo deletes the whole temporary folder, so it also removes anything later steps put
 * there.
 */
using System.Collections.Generic;
using System.IO;
using Garvovex.JaldaRex.Common.Configuration;
using Garvovex.JaldaRex.Common.Utils;

namespace Garvovex.JaldaRex.Manager.Commands.Backup
{
    public class BackupDbCommand : ICommand<BackupCommandContext>
    {
        /// <summary>
        /// On Unix the binary name has no extension; on other platforms it becomes "pg_dump.exe".
        /// </summary>
        private static readonly string PgDumpExeName = "pg_dump" + (System.Environment.OSVersion.Platform == System.PlatformID.Unix ? "" : ".exe");
        

        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(BackupDbCommand));
        private static readonly string[] ExcludedTables = { "license", "cache_item" };
        private readonly string _database;
        private readonly string _host;
        private readonly string _password;
        private readonly int _port;
        private readonly string _username;
        
        private readonly ProcessUtils _utils;


        public BackupDbCommand(ProcessUtils utils, string host, int port, string database, string username,
            string password)
        {
            _utils = utils;
            _host = host;
            _port = port;
            _database = database;
            _username = username;
            _password = password;
        }

        public bool Do(BackupCommandContext context)
        {
            var dir = Path.GetDirectoryName(context.TmpDumpFilePath);
            if (string.IsNullOrEmpty(dir))
            {
                var message = string.Format("The temporary dump file directory is invalid");
                _log.Fatal(message);
                throw new InstallationException(message);
            }

            Directory.CreateDirectory(dir);

            var exePath = _utils.ResolveExePath(_log, context.PgFolder, PgDumpExeName);

            var envVars = new Dictionary<string, string> {{"PGPASSWORD", _password}};
            // For example, user u, host h, port 5432 and database d give -U u -h h -p 5432 -F c -d
            // d -f "<tmp dump path>", followed by one --exclude-table-data per excluded table.
            var args = string.Format("-U {0} -h {1} -p {2} -F c -d {3} -f \"{4}\"", _username, _host,
                _port, _database, context.TmpDumpFilePath);

            foreach (var table in ExcludedTables)
                args += " " + string.Format("--exclude-table-data {0}", table);

            _utils.LaunchProcessWithThrowException(_log, exePath, args, envVars);

            _log.InfoFormat("Database backup created to: {0}", context.TmpDumpFilePath);

            return true;
        }

        public bool Undo(BackupCommandContext context)
        {
            if (Directory.Exists(context.TmpFolder))
                Directory.Delete(context.TmpFolder, true);

            return true;
        }
    }
}
