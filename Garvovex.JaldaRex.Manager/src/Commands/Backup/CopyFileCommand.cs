/*
 * Copies each file in the context's FilePaths that exists on disk into a "files" subfolder of the
 * temporary folder. Each copy is named by its Guid, so the archive holds no original paths.
 * Missing source files are skipped silently, and a null FilePaths leaves only the empty subfolder.
 * Undo deletes that subfolder.
 */
using System.IO;
using Garvovex.JaldaRex.Common.Utils;

namespace Garvovex.JaldaRex.Manager.Commands.Backup
{
    public class CopyFileCommand : ICommand<BackupCommandContext>
    {
        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(CopyFileCommand));
        private const string FileSubFolder = "files";

        public bool Do(BackupCommandContext context)
        {
            var dir = Path.Combine(context.TmpFolder, FileSubFolder);

            if (string.IsNullOrEmpty(dir))
            {
                var message = string.Format("The temporary file directory is invalid");
                _log.Fatal(message);
                throw new InstallationException(message);
            }

            Directory.CreateDirectory(dir);

            if (context.FilePaths == null)
                return true;


            foreach (var keyValuePair in context.FilePaths)
            {
                if (File.Exists(keyValuePair.Value))
                {
                    // The "N" format gives 32 hex digits without hyphens, for example
                    // 0f8fad5bd9cb469fa16570867728950e. RestoreFileSystemCommand looks files up by
                    // the same name.
                    var tmpPath = Path.Combine(dir, keyValuePair.Key.ToString("N"));
                    File.Copy(keyValuePair.Value, tmpPath);
                }
            }

            _log.DebugFormat("Files copied to temporary folder: {0}", dir);
           
            return true;
        }

        public bool Undo(BackupCommandContext context)
        {
            var dir = Path.Combine(context.TmpFolder, FileSubFolder);
            Directory.Delete(dir, true);

            return true;
        }
    }
}
