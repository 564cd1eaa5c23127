/*
 * Last backup step: deletes the temporary folder that held the dump and the copied files, then
 * closes the NHibernate session factory. A failed delete only logs a warning, so a locked folder
 * does not fail a backup whose archive is already written. Undo does nothing.
 */
using System;
using System.IO;
using NHibernate;

using Garvovex.JaldaRex.Common.Configuration;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.Repo.Utils;

namespace Garvovex.JaldaRex.Manager.Commands.Backup
{
    public class BackupCleanupCommand : ICommand<BackupCommandContext>
    {
        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(BackupCleanupCommand));
        private readonly ISessionManager _sessionManager;
        
        public BackupCleanupCommand(ISessionManager sessionManager)
        {
            _sessionManager = sessionManager;
        }
        
        public bool Do(BackupCommandContext context)
        {
            // Delete temp dir.
            try
            {
                Directory.Delete(context.TmpFolder, true);

                _log.DebugFormat("Temporary folder removed: {0}", context.TmpFolder);
            }
            catch (Exception)
            {
                _log.WarnFormat("Cannot delete temporary folder: {0}", context.TmpFolder);
            }

            // Any later database work through this session manager must first refresh the factory,
            // as RestoreDbCommand does.
            _sessionManager.GetSessionFactory().Close();
            _log.DebugFormat("The NHibernate session factory was closed.");

            return true;
        }

        public bool Undo(BackupCommandContext context)
        {
            return true;
        }
    }
}
