/*
 * First restore step: unpacks the backup zip into the context's temporary folder, creating the
 * folder first. It throws InstallationException when no folder name is set. Undo removes the
 * temporary folder if it exists.
 */
using System.IO;
using System.IO.Compression;
using Garvovex.JaldaRex.Common.Configuration;
using Garvovex.JaldaRex.Common.Utils;

namespace Garvovex.JaldaRex.Manager.Commands.Restore
{
    public class ExtractArchiveCommand : ICommand<RestoreCommandContext>
    {
        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(ExtractArchiveCommand));

        public bool Do(RestoreCommandContext context)
        {
            if (string.IsNullOrEmpty(context.TmpFolder))
            {
                var message = string.Format("The temporary file directory is invalid");
                _log.Fatal(message);
                throw new InstallationException(message);
            }

            Directory.CreateDirectory(context.TmpFolder);

            // This overload does not overwrite, so extracting into a folder that already holds an
            // entry with the same name throws.
            ZipFile.ExtractToDirectory(context.BackupFilePath, context.TmpFolder);

            _log.DebugFormat("Archive {0} extracted to temporary folder {1}", context.BackupFilePath, context.TmpFolder);

            return true;
        }

        public bool Undo(RestoreCommandContext context)
        {
            if (Directory.Exists(context.TmpFolder))
                Directory.Delete(context.TmpFolder, true);

            return true;
        }
    }
}
