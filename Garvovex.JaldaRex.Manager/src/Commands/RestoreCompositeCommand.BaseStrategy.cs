/*
 * Assembles the restore pipeline over one RestoreCommandContext: extract the archive, stop
 * services while recording their states, restore the database and file system, clean up, then
 * return services to the recorded states. A failure after the stop step reaches
 * StopServiceCommand.Undo during the reverse undo, and that Undo sets services back from the same
 * states.
 */
using Autofac;
using Garvovex.JaldaRex.Common.Exceptions;
using Garvovex.JaldaRex.Manager.Commands.Restore;
using Garvovex.JaldaRex.Manager.Strategy;
using Garvovex.JaldaRex.Common.Utils;

namespace Garvovex.JaldaRex.Manager.Commands
{
    public class RestoreCompositeCommand: BaseStrategy<RestoreCommandContext>
    {
        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(RestoreCompositeCommand));

        public RestoreCompositeCommand(
            ExtractArchiveCommand archive, StopServiceCommand stoSvc,
            RestoreDbCommand restoreDb,
            RestoreFileSystemCommand restoFs, RestoreCleanupCommand restoCleanup,
            RestoreServiceStatusCommand svcStatusCmd) : base(_log,
            new ICommand<RestoreCommandContext>[]
        {
            archive,
            stoSvc, restoreDb, restoFs,
            restoCleanup, svcStatusCmd,
        })
        {

        }
    }
}
