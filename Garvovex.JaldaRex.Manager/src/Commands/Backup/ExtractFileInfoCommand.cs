/*
 * Reads the map of file Guids to stored paths from the file service inside a database session and
 * stores it in the context's FilePaths for CopyFileCommand. Database errors propagate unless
 * SkipDatabaseErrors is set. In that case the error is logged and an empty map is stored, so the
 * backup continues and archives no files.
 */
using System;
using System.Collections.Generic;
using Npgsql;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.Repo.Utils;

namespace Garvovex.JaldaRex.Manager.Commands.Backup
{
    public class ExtractFileInfoCommand : ICommand<BackupCommandContext>
    {
        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(ExtractFileInfoCommand));
        private readonly IFileService _fileService;
        private readonly ISessionManager _sessionManager;

        public ExtractFileInfoCommand(IFileService fileService, ISessionManager sessionManager)
        {
            _fileService = fileService;
            _sessionManager = sessionManager;
        }

        public bool Do(BackupCommandContext context)
        {
            var ret = new Dictionary<Guid, string>();
            _log.Debug("Finding files");
            try
            {
                ret = _sessionManager.WithSession(s => _fileService.GetAllFilePaths());
            }
            catch (Exception ex)
            {
                if (!context.SkipDatabaseErrors)
                    throw;

                _log.ErrorFormat("Skipped database error: {0}", ex.Message);
            }
            context.FilePaths = ret;
            _log.Debug("File ids retrieved");

            return true;
        }

        public bool Undo(BackupCommandContext context)
        {
            return true;
        }
    }
}
