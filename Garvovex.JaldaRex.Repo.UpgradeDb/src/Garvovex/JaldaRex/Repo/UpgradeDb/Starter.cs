/*
 * Configures logging, merges app settings into the command-line arguments and parses them into
 * Options. It then builds an NHibernate session factory and runs an export, an upgrade, or both.
 * When both are requested, export runs first, so the dump file is named after the version read
 * before upgrading. With neither mode set, or export without a pg folder, usage is printed and the
 * program exits.
 */
using System;
using System.Configuration;
using System.Linq;
using CommandLine;
using log4net.Config;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.Repo.Utils;

namespace Garvovex.JaldaRex.Repo.UpgradeDb
{
    class Starter
    {
        static readonly NPLog _log = NPLogManager.GetLogger(typeof(Starter));

        static void Main(string[] args)
        {
            XmlConfigurator.Configure();

            var arguments = args.ToList();

            // Each app setting becomes --key value unless some argument already contains the key
            // as a substring, so command-line values take precedence; a key pg-host is skipped
            // when --pg-host=db is passed.
            foreach (string key in ConfigurationManager.AppSettings)
            {
                if (!args.Any(s => s.Contains(key)))
                {
                    arguments.Add($"--{key}");
                    arguments.Add($"{ConfigurationManager.AppSettings.Get(key)}");
                }
            }

            var parsed = Parser.Default.ParseArguments<Options>(arguments.ToArray());
            // A failed parse falls back to a default Options, whose Export and UpgradeDatabase are
            // false, so the check below prints usage and returns.
            var options = (parsed as Parsed<Options>)?.Value ?? new Options();

            if (parsed.Tag != ParserResultType.Parsed)
            {
                _log.Info("Some arguments could not be parsed.");
                _log.Info("Use --help for help with the command line arguments.");
            }

            if (!options.Export && !options.UpgradeDatabase)
            {
                Console.WriteLine(options.GetUsage());
                return;
            }

            if (options.Export && string.IsNullOrEmpty(options.PgFolder))
            {
                Console.WriteLine(options.GetUsage());
                return;
            }

            NHibernate.Cfg.Configuration configuration = null;

            var dbCreated = false;

            var sessionFactory = NHibernateUtils.CreateNHibernateSessionFactory(options.PgHost, options.PgPort, options.PgUsername,
                    options.PgPassword, options.PgDatabase, NHibernateUtils.DbAction.None, out configuration, out dbCreated);

            var sessionManager = new SessionManager(sessionFactory);

            // UpgradeHelper reads the current version in its constructor, so an unreachable
            // database throws here, before either action.
            var upgradeHelper = new UpgradeHelper(sessionManager, options.RootFolderPath);

            if (options.Export)
            {
                var export = new ExportHelper(upgradeHelper,
                    options.PgHost,
                    options.PgPort,
                    options.PgUsername,
                    options.PgPassword,
                    options.PgDatabase,
                    options.RootFolderPath,
                    options.PgFolder
                );

                export.ExportDbToFile(options.SchemaOnly, options.DataOnly);
            }

            if (options.UpgradeDatabase)
            {
                upgradeHelper.UpgradeDb();
            }
        }
    }
}
