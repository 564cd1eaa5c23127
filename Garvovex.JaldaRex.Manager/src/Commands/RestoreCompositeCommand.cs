/*
 * Builds the restore chain, which runs in order: extract the archive, StopServiceCommand, replace
 * the database, copy files back, delete the temporary folder, then RestoreServiceStatusCommand.
 * The file step must follow the database step, because it reads destination paths from the
 * restored data.
 */
using Garvovex.JaldaRex.Common.Configuration;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Manager.Commands.Restore;

namespace Garvovex.JaldaRex.Manager.Commands
{
    public class RestoreCompositeCommand : CompositeCommand<RestoreCommandContext>
    {
        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(RestoreCompositeCommand));
        public RestoreCompositeCommand(ExtractArchiveCommand extractArchiveCommand, StopServiceCommand stopServiceCommand, RestoreDbCommand restoreDbCommand, RestoreFileSystemCommand restoreFileSystemCommand, RestoreCleanupCommand restoreCleanupCommand, RestoreServiceStatusCommand restoreServiceStatusCommand) : base(_log)
        {
            CommandChain.Add(extractArchiveCommand);
            CommandChain.Add(stopServiceCommand);
            CommandChain.Add(restoreDbCommand);
            CommandChain.Add(restoreFileSystemCommand);
            CommandChain.Add(restoreCleanupCommand);
            CommandChain.Add(restoreServiceStatusCommand);
        }
    }
}
