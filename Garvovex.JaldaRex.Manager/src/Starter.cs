/*
 * Program entry point: it appends app settings to the command line as fallback options, parses a
 * backup or restore verb, checks the database and builds the NHibernate session factory. It then
 * registers everything in an Autofac container and runs the matching strategy in one lifetime
 * scope. The parsed verb's options object feeds both ManagerModule and the command context, and
 * the Action value chooses which strategy is resolved.
 */
using Autofac;
using CommandLine;
using Garvovex.JaldaRex.Manager.Commands.Backup;
using Garvovex.JaldaRex.Manager.Commands.Restore;
using Garvovex.JaldaRex.Manager.Strategy;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.Repo.Utils;
using Garvovex.JaldaRex.Common.Configuration;
using Garvovex.JaldaRex.Common.Utils;
using System.Configuration;
using System;
using System.Linq;

namespace Garvovex.JaldaRex.Manager
{
    class Starter
    {
        public enum Action
        {
            None,
            Backup,
            Restore
        }

        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(Starter));

        static void Main(string[] args)
        {
            log4net.Config.XmlConfigurator.Configure();

            var argsList = args.ToList();

            var appSettings = ConfigurationManager.AppSettings;
            foreach (var key in appSettings.AllKeys)
            {
                // This is a substring test: any argument containing the key text, as an option
                // name or a value, counts as supplying that setting, so the setting is not added.
                if (args.Any(s => s.Contains(key)))                
                    continue;

                // Each remaining setting becomes a "--key value" pair after the user's arguments,
                // so the parser reads setting keys as long option names.
                argsList.Add("--" + key);
                argsList.Add($"{appSettings.Get(key)}");                
            }

            string invokedVerb = null;
            object invokedVerbInstance = null;
            var action = Action.None;

            var options = new CommandLineOptions();
            var opts = argsList.ToArray();
            var parsed = Parser.Default.ParseArguments(opts, options.VerbTypes);
            parsed.WithParsed(subOptions =>
                {
                    // Runs only on a successful parse; it records the verb name from the options
                    // class's VerbAttribute and keeps the options object for later casts.
                    invokedVerb = subOptions.GetType().GetCustomAttributes(typeof(VerbAttribute), false).Cast<VerbAttribute>().First().Name;
                    invokedVerbInstance = subOptions;
                });
            if (parsed.Tag != ParserResultType.Parsed)
            {
                _log.Error(@"Some arguments could not be parsed.");
                _log.Info(@"Use --help for help with the command line arguments.");
                // Exit code 1 ends the process before any database or container work.
                System.Environment.Exit(1);
            }

            var builder = new ContainerBuilder();

            // configure workflow
            Options verbOptions = null;
            // These strings must match the VerbAttribute names, for example "restore" on
            // RestoreSubOptions.
            if (invokedVerb == @"backup")
            {
                action = Action.Backup;
                var backupSubOptions = (BackupSubOptions)invokedVerbInstance;
                verbOptions = backupSubOptions;
            }
            if (invokedVerb == @"restore")
            {
                action = Action.Restore;
                var restoreSubOptions = (RestoreSubOptions) invokedVerbInstance;
                verbOptions = restoreSubOptions;
            }

            NHibernate.Cfg.Configuration configuration = null;
            // verbOptions stays null if the verb is neither backup nor restore, and this line then
            // throws NullReferenceException.
            var isNewDb = !NHibernateUtils.DatabaseExists(verbOptions.PgHost, verbOptions.PgPort,verbOptions.PgUsername, verbOptions.PgPassword, verbOptions.PgDatabase);
            // The isNewDb computed above is overwritten through the out argument, so ManagerModule
            // receives the value this factory call reports.
            var factory = NHibernateUtils.CreateNHibernateSessionFactory(verbOptions.PgHost, verbOptions.PgPort, 
                verbOptions.PgUsername, verbOptions.PgPassword, verbOptions.PgDatabase, NHibernateUtils.DbAction.None, out configuration, out isNewDb);
            builder.RegisterInstance(verbOptions);
            var sessionManager = new SessionManager(factory);
            // Services are listed in stop order, and each service status wait is bounded by
            // TimeoutSec seconds.
            builder.RegisterModule(new ManagerModule()
                {
                    SessionManager = sessionManager,
                    Options = verbOptions,
                    IsNewDb = isNewDb,
                    Services = new[] {@"GarvovexJaldaRexWebEngine", @"GarvovexJaldaRexScheduler", @"GarvovexJaldaRexEngine"},
                    TimeoutSec = 60,
                }
            );

            var container = builder.Build();
            
            _log.Debug(@"Container built");
            _log.Debug($@"Launching action: {action}");

            using (var scope = container.BeginLifetimeScope())
            {
                switch (action)
                {
                    case Action.Backup:
                    {
                        var strategy = scope.Resolve<BackupStrategy>();
                        // Backup runs with skipDatabaseErrors false, unlike the restore point that
                        // RestoreStrategy creates.
                        var context = new BackupCommandContext(
                            ((BackupSubOptions)invokedVerbInstance).BackupFilePath, ((BackupSubOptions)invokedVerbInstance).PgFolder, skipDatabaseErrors: false);
                        strategy.Launch(context);
                        break;
                    }
                    case Action.Restore:
                    {
                        var strategy = scope.Resolve<RestoreStrategy>();
                        // The context picks its own timestamped temporary folder for the restore
                        // point.
                        var context = new RestoreCommandContext(
                            ((RestoreSubOptions)invokedVerbInstance).BackupFilePath, ((RestoreSubOptions)invokedVerbInstance).PgFolder);
                        strategy.Launch(context);
                        break;
                    }
                }
            }
        }
    }
}
