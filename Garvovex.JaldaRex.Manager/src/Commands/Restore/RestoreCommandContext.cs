/*
 * Holds the state that one restore run shares across its commands: the archive and PostgreSQL
 * folder paths, and a temporary working folder with a fixed restore-point archive path inside it.
 * It also records service states before the services are changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceProcess;

namespace Garvovex.JaldaRex.Manager.Commands.Restore
{

    public class RestoreCommandContext : CommandContext
    {
        public RestoreCommandContext(string backupFilePath, string pgFolder)
        {
            BackupFilePath = backupFilePath;
            PgFolder = pgFolder;

            // The folder name embeds the local time to the second, so contexts built at different
            // seconds get separate folders under the system temp path.
            var workingFolder = $@"jaldarexrestore_{DateTime.Now:yyyyMMddHHmmss}";
            TmpFolder = Path.Combine(Path.GetTempPath(), workingFolder);
            TmpBackupFilePath = Path.Combine(TmpFolder, @"restorepoint.zip");

            // Created empty so ServiceCommand can record and look up states by service name;
            // FilePaths and TmpDumpFilePath start null.
            ServiceInitialStates = new Dictionary<string, ServiceControllerStatus>();
        }

        public string TmpBackupFilePath { get; set; }

        /// <summary>
        /// Initial service states. 
        /// Used to store in memory services status to restore in case of command failure.
        /// </summary>
        public Dictionary<string, ServiceControllerStatus> ServiceInitialStates { get; private set; }
        public string PgFolder { get; set; }
        public string BackupFilePath { get; set; }
        public string TmpFolder { get; set; }

        public Dictionary<Guid, string> FilePaths { get; set; }
        public string TmpDumpFilePath { get; set; }
    }
}
