/*
 * Assembles the backup pipeline from six injected commands that share one BackupCommandContext:
 * prerequisite check, database backup, file info extraction, file copy, archive creation and
 * cleanup. BaseStrategy runs the array front to back and undoes it in reverse on an exception, so
 * this array order is the execution order.
 */
using Autofac;
using Garvovex.JaldaRex.Manager.Commands.Backup;
using Garvovex.JaldaRex.Manager.Strategy;
using Garvovex.JaldaRex.Common.Utils;

namespace Garvovex.JaldaRex.Manager.Commands
{
    public class BackupCompositeCommand : BaseStrategy<BackupCommandContext>
    {
        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(BackupCompositeCommand));

        public BackupCompositeCommand(BackupCheckPrerequisitesCommand backupCheck, BackupDbCommand backupDb, 
            ExtractFileInfoCommand extractFileInfo, CopyFileCommand copyFile, CreateArchiveCommand compressFile,
            BackupCleanupCommand backupCleanup) : base(_log,
            new ICommand<BackupCommandContext>[]
            {
                backupCheck,
                backupDb, 
                extractFileInfo, copyFile,
                compressFile, backupCleanup
            })
        {
        }
    }
}
