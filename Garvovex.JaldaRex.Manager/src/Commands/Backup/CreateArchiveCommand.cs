/*
 * Zips the whole temporary folder into the backup path, including the dump and the "files"
 * subfolder. It uses the fastest compression and adds no base-directory entry. Undo deletes only
 * the archive.
 */
using System.IO;
using System.IO.Compression;
using Garvovex.JaldaRex.Common.Utils;

namespace Garvovex.JaldaRex.Manager.Commands.Backup
{
    public class CreateArchiveCommand : ICommand<BackupCommandContext>
    {
        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(CreateArchiveCommand));

        public bool Do(BackupCommandContext context)
        {
            var dir = Path.GetDirectoryName(context.BackupFilePath);

            // A bare file name has an empty directory part, which means the current directory, so
            // no folder is created.
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            // Create archive.
            ZipFile.CreateFromDirectory(context.TmpFolder, context.BackupFilePath, CompressionLevel.Fastest, false);

            _log.InfoFormat("Archive created to {0}", context.BackupFilePath);

            return true;
        }

        public bool Undo(BackupCommandContext context)
        {
            // Delete only archive
            if (File.Exists(context.BackupFilePath))
                File.Delete(context.BackupFilePath);

            return true;
        }
    }
}
