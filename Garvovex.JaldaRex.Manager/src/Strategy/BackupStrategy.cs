/*
 * Runs the backup composite once; if it throws, the error is logged and the composite's Undo is
 * called, and a failure there is logged too. Launch does not rethrow, so callers learn of success
 * or failure only from the log.
 */
using System;
using Garvovex.JaldaRex.Manager.Commands;
using Garvovex.JaldaRex.Manager.Commands.Backup;
using Garvovex.JaldaRex.Common.Utils;

namespace Garvovex.JaldaRex.Manager.Strategy
{
    public class BackupStrategy : IStrategy<BackupCommandContext>
    {
        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(BackupStrategy));
        private readonly BackupCompositeCommand _backupCommand;

        public BackupStrategy(BackupCompositeCommand backupCommand)
        {
            _backupCommand = backupCommand;
        }

        public void Launch(BackupCommandContext context)
        {
            try
            {
                // The return value of Do is ignored; only an exception counts as failure.
                _backupCommand.Do(context);
                _log.InfoFormat(@"The backup operation has completed successfully.");
            }
            catch (Exception e)
            {
                _log.ErrorFormat("Error processing command, trying to undo performed operations.\nError: {0}", e.Message);
                try
                {
                    // Undo is asked of the whole composite, whichever step failed.
                    _backupCommand.Undo(context);
                }
                catch (Exception exceptionUndoing)
                {
                    _log.ErrorFormat(
                        "Error undoing command type: {0}.\nError: {1}", _backupCommand.GetType().Name, exceptionUndoing.Message);
                }
            }
        }
    }
}
