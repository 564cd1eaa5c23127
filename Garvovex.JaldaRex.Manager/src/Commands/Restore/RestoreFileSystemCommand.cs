/*
 * Copies the backed-up files from the extracted "files" subfolder back to the paths recorded for
 * them. The Guid-to-path map is read through the file service after the database step, so the
 * paths come from the restored data. Any error reading the map is rethrown. Missing backup copies
 * are logged and skipped, parent folders are created, and existing targets are overwritten. Undo
 * deletes each mapped destination file that exists.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Garvovex.JaldaRex.Common.Configuration;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Service;

namespace Garvovex.JaldaRex.Manager.Commands.Restore
{
    public class RestoreFileSystemCommand : ICommand<RestoreCommandContext>
    {
        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(RestoreFileSystemCommand));
        private const string FileSubFolder = "files";
        private readonly IFileService _fileService;
        private readonly ISessionManager _sessionManager;
        
        public RestoreFileSystemCommand(IFileService fileService, ISessionManager sessionManager)
        {
            _fileService = fileService;
            _sessionManager = sessionManager;
        }

        public bool Do(RestoreCommandContext context)
        {
            var ret = new Dictionary<Guid, string>();
            _log.Debug("Finding files");
            
            try
            {
                ret = _sessionManager.WithSession(s => _fileService.GetAllFilePaths());
            }
            catch (Exception ex)
            {
                _log.Debug("Error trying to restore file system", ex);
                throw;
            }
            
            context.FilePaths = ret;
            
            foreach (var keyValuePair in ret)
            {
                // This matches the name CopyFileCommand gave each copy: the Guid as 32 hex digits
                // without hyphens.
                var sourceFile = Path.Combine(context.TmpFolder, FileSubFolder, keyValuePair.Key.ToString("N"));
                var destFile = keyValuePair.Value;

                if (!File.Exists(sourceFile))
                {
                    _log.ErrorFormat("File {0} does not exist in the source backup package.", sourceFile);
                    continue;
                }

                var dir = Path.GetDirectoryName(destFile);
                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                    Directory.CreateDirectory(dir);

                File.Copy(sourceFile, destFile, true);
            }

            _log.Debug("Files restored to correct system paths");
            
            return true;
        }

        public bool Undo(RestoreCommandContext context)
        {
            if (context.FilePaths == null)
                return true;

            // This also removes files that existed at those paths before the restore and were only
            // overwritten.
            foreach (var keyValuePair in context.FilePaths)
            {
                if (File.Exists(keyValuePair.Value))
                    File.Delete(keyValuePair.Value);
            }

            return true;
        }
    }
}
