using System;
using System.Collections.Generic;
using System.IO;

namespace Garvovex.JaldaRex.Manager.Commands.Backup
{
    /// <summary>
    /// Shared state for the backup steps. All paths derive from one timestamp taken at
    /// construction.
    /// </summary>
    public class BackupCommandContext : CommandContext
    {
        public BackupCommandContext(string backupFilePath, string pgFolder, bool skipDatabaseErrors)
        {
            SkipDatabaseErrors = skipDatabaseErrors;
            BackupFilePath = backupFilePath;
            PgFolder = pgFolder;

            // For example, 14:05:09 gives "jaldarexbackup_<date>140509". That name is used both
            // for the temporary folder and for the dump file inside it.
            var backupName = string.Format("jaldarexbackup_{0:yyyyMMddHHmmss}", DateTime.Now);
            TmpFolder = Path.Combine(Path.GetTempPath(), backupName);
            // Restore finds the dump by the "jaldarexbackup" prefix, so this name must keep that
            // prefix.
            DumpFileName = backupName;
            var tmpDumpFilePath = Path.Combine(TmpFolder, DumpFileName);
            TmpDumpFilePath = tmpDumpFilePath;
        }

        public string BackupFilePath { get; set; }
        public string PgFolder { get; set; }
        public string TmpFolder { get; set; }
        public string DumpFileName { get; set; }
        public string TmpDumpFilePath { get; set; }
        public Dictionary<Guid, string> FilePaths { get; set; }
        public bool SkipDatabaseErrors { get; set; }
    }
}
