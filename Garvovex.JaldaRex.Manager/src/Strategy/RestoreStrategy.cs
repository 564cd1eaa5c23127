/*
 * Protects a restore with a restore point: it first runs the backup composite into the context's
 * temporary archive path and abandons the restore if that throws. It then runs the restore
 * composite on the user's archive. If that throws, it replays the restore composite from the
 * restore point with a fresh context, and if that also throws it copies the restore point into the
 * working directory. Undo on the original context runs last unless the copy failed or no restore
 * point file is found.
 */
using Garvovex.JaldaRex.Manager.Commands;
using Garvovex.JaldaRex.Manager.Commands.Backup;
using Garvovex.JaldaRex.Manager.Commands.Restore;
using Garvovex.JaldaRex.Common.Utils;
using System.IO;
using System;

namespace Garvovex.JaldaRex.Manager.Strategy
{
    public class RestoreStrategy : IStrategy<RestoreCommandContext>
    {
        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(RestoreStrategy));

        private readonly BackupCompositeCommand _backupCompositeCommand;
        private readonly RestoreCompositeCommand _restoreCommand;

        public RestoreStrategy(RestoreCompositeCommand restoreCommand, BackupCompositeCommand backupCompositeCommand)
        {
            _restoreCommand = restoreCommand;
            _backupCompositeCommand = backupCompositeCommand;
        }

        public void Launch(RestoreCommandContext context)
        {
            // skipDatabaseErrors true marks this backup as a restore point rather than an ordinary
            // backup.
            var backupContext = new BackupCommandContext(context.TmpBackupFilePath, context.PgFolder, skipDatabaseErrors: true);
            // pre-restore backup
            try
            {
                _log.InfoFormat(@"Creating safe restore point into folder: {0}", context.TmpBackupFilePath);
                _backupCompositeCommand.Do(backupContext);
            }
            catch (Exception e)
            {
                _log.ErrorFormat(
                    @"Error creating restore point, the restore will stop, error: {0}", e.Message);
                // Returning here means no restore command has run on this context.
                return;
            }

            try
            {
                _restoreCommand.Do(context);
                _log.InfoFormat(@"The restore operation has completed successfully.");
            }
            catch (Exception e)
            {
                _log.ErrorFormat("Error processing command, trying to undo performed operations.\nError: {0}", e.Message);
                // Restoration failed: try to recover from the previous db state.
                try
                {
                    _log.ErrorFormat(@"Trying to recover restoring to initial state");

                    // A fresh context restores from the restore point archive and starts with
                    // empty service states, so states recorded by the failed run are not reused.
                    var recoverContext = new RestoreCommandContext(context.TmpBackupFilePath, context.PgFolder);
                    // create restore command and restore using the backup file
                    _restoreCommand.Do(recoverContext);
                }
                catch (Exception exceptionRecovering)
                {
                    _log.FatalFormat("Error recovering intial state: {0}.", exceptionRecovering.Message);

                    // Failed to recover from backup. Copy backup archive to current directory and exit.
                    if (!string.IsNullOrEmpty(context.TmpBackupFilePath) && File.Exists(context.TmpBackupFilePath))
                    {
                        // The copy is named by the current time and the archive's file name, e.g.
                        // <yyyyMMddHHmmss>.restorepoint.zip, in the process's working directory;
                        // File.Copy without an overwrite flag throws if that name already exists.
                        var newArchivePath = Path.Combine(@".", $"{DateTime.Now:yyyyMMddHHmmss}." + Path.GetFileName(context.TmpBackupFilePath));
                        try
                        {
                            File.Copy(context.TmpBackupFilePath, newArchivePath);
                            _log.FatalFormat("A copy of the restore point has been saved to the current folder to: {0}.\nRefer to the log file for more information.", newArchivePath);
                        }
                        catch (Exception exceptionMovingBackup)
                        {
                            _log.FatalFormat(
                                "Error copying the restorepoint file: {0}.\n\nRefer to the log file for more information, exiting.", exceptionMovingBackup.Message);
                            return;
                        }
                    }
                    else
                    {
                        _log.FatalFormat($"No restorepoint file was found.\nExiting.");
                        return;
                    }
                }

                try
                {
                     // Reached after a successful recovery or after the restore point was copied
                     // out; a failure here is only logged.
                     _restoreCommand.Undo(context);
                }
                catch (Exception exceptionUndoing)
                {
                    _log.ErrorFormat(
                        "Error undoing command type: {0}.\nError: {1}", _restoreCommand.GetType().Name, exceptionUndoing.Message);
                }
            }
        }
    }
}
