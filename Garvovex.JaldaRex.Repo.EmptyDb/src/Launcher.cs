using System;
using System.Configuration;
using System.Linq;
using Garvovex.JaldaRex.Common.Configuration;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.Repo.Utils;

namespace Garvovex.JaldaRex.Repo.EmptyDb
{
    public class Launcher
    {
        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(Launcher));

        private static void Main(string[] args)
        {
            // configure logger engine
            log4net.Config.XmlConfigurator.Configure();

            var argsList = args.ToList();

            foreach (string key in ConfigurationManager.AppSettings)
            {
                // The match is a substring test on every raw argument, values included, so a
                // command-line value that happens to contain a setting's name also suppresses that
                // setting's default.
                if (!args.Any(s => s.Contains(key)))
                {
                    // Each missing setting goes in front as a "--key value" pair, so command-line
                    // values win, settings only fill the gaps, and a user's option given without
                    // its value cannot take a setting's name as that value.
                    argsList.InsertRange(0, new[] { "--" + key, $"{ConfigurationManager.AppSettings.Get(key)}" });
                }
            }

            var parsed = CommandLine.Parser.Default.ParseArguments<Options>(argsList.ToArray());
            var argumentOptions = (parsed as CommandLine.Parsed<Options>)?.Value ?? new Options();
            // A parse failure is logged and Launch is not run.
            if (parsed.Tag != CommandLine.ParserResultType.Parsed)
            {
                _log.Info("Some arguments could not be parsed.", null);
                _log.Info("Use --help for help with the command line arguments.", null);
                return;
            }
        
            /* run */
            Launch(argumentOptions.PgHost, argumentOptions.PgPort, argumentOptions.PgUsername,
                argumentOptions.PgPassword, argumentOptions.PgDatabase, argumentOptions.AdminUsername, argumentOptions.AdminEmail, argumentOptions.AdminPassword);
        }

        public static void Launch(string pgHost, int pgPort, string pgUsername, string pgPassword, string pgDatabase, string adminUser, string adminEmail, string adminPassword)
        {
            // Creates a missing database with its schema; an existing schema is only validated.
            var sessionFactory = NHibernateUtils.CreateNHibernateSessionFactory(pgHost, pgPort, pgUsername, pgPassword, pgDatabase, NHibernateUtils.DbAction.ValidateSchema, out _, out _);
            ISessionManager sessionManager = new SessionManager(sessionFactory);
            try
            {
                sessionManager.OpenConversation(System.Data.IsolationLevel.ReadCommitted, false);

                var emptyDb = new EmptyDb(sessionManager);
                emptyDb.Fill(adminUser, adminEmail, adminPassword);
            }
            finally
            {
                sessionManager.EndConversation();
            }
        }
    }
}
