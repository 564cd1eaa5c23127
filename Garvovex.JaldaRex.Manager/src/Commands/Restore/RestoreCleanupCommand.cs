/*
 * Deletes the temporary folder holding the extracted archive. A failed delete is logged as a
 * warning and Do still returns true, so a cleanup problem does not make the chain report failure.
 * Undo does nothing.
 */
using System.IO;
using System.IO.Compression;

using Garvovex.JaldaRex.Common.Configuration;
using Garvovex.JaldaRex.Common.Utils;

namespace Garvovex.JaldaRex.Manager.Commands.Restore
{
    public class RestoreCleanupCommand : ICommand<RestoreCommandContext>
    {
        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(RestoreCleanupCommand));
        public bool Do(RestoreCommandContext context)
        {
            // Delete temp data.
            try
            {
                Directory.Delete(context.TmpFolder, true);

                _log.DebugFormat("Temporary folder removed: {0}", context.TmpFolder);
            }
            catch (System.Exception)
            {
                _log.WarnFormat("Cannot delete temporary folder: {0}", context.TmpFolder);
            }
            

            return true;
        }

        public bool Undo(RestoreCommandContext context)
        {
            return true;
        }
    }
}
