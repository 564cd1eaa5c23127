/*
 * First backup step: Do returns false when there is no database, which stops the chain before any
 * later step runs. An existing file at the backup path throws InstallationException instead. Undo
 * has nothing to reverse.
 */
using System.IO;
using Garvovex.JaldaRex.Common.Configuration;
using Garvovex.JaldaRex.Common.Utils;

namespace Garvovex.JaldaRex.Manager.Commands.Backup
{
    public class BackupCheckPrerequisitesCommand : ICommand<BackupCommandContext>
    {
        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(BackupCheckPrerequisitesCommand));
        private readonly bool _isNewDb;


        public BackupCheckPrerequisitesCommand(bool isNewDb)
        {
            _isNewDb = isNewDb;
        }

        public bool Do(BackupCommandContext context)
        {
            if (_isNewDb)
            {
                _log.InfoFormat("No database was found for the this backup");
                return false;
            }

            // This runs before any dump or temporary folder exists, so failing here leaves nothing
            // to clean up.
            if (File.Exists(context.BackupFilePath))
            {
                var message = string.Format("A backup file already exists at {0}.\nMove it and retry.",
                    context.BackupFilePath);
                _log.FatalFormat(message);
                throw new InstallationException(message);
            }

            return true;
        }


        public bool Undo(BackupCommandContext context)
        {
            return true;
        }
    }
}
