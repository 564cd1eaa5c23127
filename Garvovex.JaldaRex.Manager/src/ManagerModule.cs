/*
 * Autofac module that registers the backup and restore commands, their composites and their
 * strategies, using values the caller sets on its properties. Lambda registrations read those
 * properties when a component is resolved, so the properties must be set before resolving. Helpers
 * are single instances, while commands keep Autofac's default per-dependency lifetime, so each
 * composite resolution builds its own command objects.
 */
using System.Linq;
using Autofac;
using Autofac.Core;
using Garvovex.JaldaRex.Common.Configuration;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Manager.Commands;
using Garvovex.JaldaRex.Manager.Commands.Backup;
using Garvovex.JaldaRex.Manager.Commands.Restore;
using Garvovex.JaldaRex.Manager.Strategy;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.Repo.Utils;

namespace Garvovex.JaldaRex.Manager
{
    public class ManagerModule: Module
    {
        public ISessionManager SessionManager { get; set; }
        public Options Options { get; set; }
        /// <summary>
        /// Order matters: services are stopped front to back and later returned to their states
        /// back to front.
        /// </summary>
        public string[] Services { get; set; }
        public int TimeoutSec { get; set; }
        public bool IsNewDb { get; set; }

        protected override void Load(ContainerBuilder builder)
        {
            builder.Register(c => SessionManager).As<ISessionManager>();
            builder.RegisterType<QueryUtils>().SingleInstance();
            // One DiskFileService is shared; it is built from the resolved session manager and
            // QueryUtils plus the root folder from Options.
            builder.Register(f => new DiskFileService(f.Resolve<ISessionManager>(), f.Resolve<QueryUtils>(),
                Options.RootFolderPath)).As<IFileService>().SingleInstance();
            builder.RegisterType<ProcessUtils>().AsSelf().SingleInstance();
            builder.RegisterType<FileNameResolver>().AsSelf().SingleInstance();
            // register individual commands
            builder.RegisterType<ExtractFileInfoCommand>();
            // The database commands take their connection settings straight from Options rather
            // than from the container.
            builder.Register(c => new BackupDbCommand(
                c.Resolve<ProcessUtils>(),
                Options.PgHost, Options.PgPort, Options.PgDatabase,
                Options.PgUsername, Options.PgPassword));
            builder.Register(c => new BackupCheckPrerequisitesCommand(IsNewDb));
            builder.RegisterType<CopyFileCommand>();
            builder.RegisterType<CreateArchiveCommand>();
            builder.RegisterType<BackupCleanupCommand>();
            // register backup composite command
            builder.RegisterType<BackupCompositeCommand>();
            // register backup workflow
            builder.RegisterType<BackupStrategy>();

            builder.RegisterType<ExtractArchiveCommand>();
            builder.Register(c => new StopServiceCommand(Services, TimeoutSec));
            builder.Register(c => new RestoreDbCommand(SessionManager, 
                    c.Resolve<ProcessUtils>(), Options.PgHost, 
                    Options.PgPort, Options.PgDatabase, 
                    Options.PgUsername, Options.PgPassword, IsNewDb));
            builder.RegisterType<RestoreFileSystemCommand>();
            builder.RegisterType<RestoreCleanupCommand>();
            // This is a reversed copy, which leaves Services untouched: with Services {A, B, C}
            // the stop step walks A, B, C and this command walks C, B, A.
            builder.Register(c => new RestoreServiceStatusCommand(Services.Reverse().ToArray(), TimeoutSec));
            // register restore composite command
            builder.RegisterType<RestoreCompositeCommand>();
            // register restore workflow
            builder.RegisterType<RestoreStrategy>();
        }
    }
}
