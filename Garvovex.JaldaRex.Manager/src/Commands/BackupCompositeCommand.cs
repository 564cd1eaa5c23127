/*
 * Builds the backup chain, which runs in the order added: check prerequisites, read file paths,
 * dump the database, copy files, zip, and clean up. The order matters: copying needs FilePaths,
 * and the zip needs both the dump and the files in the temporary folder.
 */
using Garvovex.JaldaRex.Common.Configuration;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Manager.Commands.Backup;

namespace Garvovex.JaldaRex.Manager.Commands
{
    public class BackupCompositeCommand : CompositeCommand<BackupCommandContext>
    {
        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(BackupCompositeCommand));

        public BackupCompositeCommand(BackupCheckPrerequisitesCommand backupCheckPrerequisitesCommand, ExtractFileInfoCommand extractFileInfoCommand, BackupDbCommand backupDbCommand, CopyFileCommand copyFileCommand, CreateArchiveCommand createArchiveCommand, BackupCleanupCommand backupCleanupCommand) : base(_log)
        {
            CommandChain.Add(backupCheckPrerequisitesCommand);
            CommandChain.Add(extractFileInfoCommand);
            CommandChain.Add(backupDbCommand);
            CommandChain.Add(copyFileCommand);
            CommandChain.Add(createArchiveCommand);
            CommandChain.Add(backupCleanupCommand);
        }
    }
}
