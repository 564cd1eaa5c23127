/*
 * Process entry point that runs EngineService as a Windows service through Topshelf. It switches
 * the process to window station Winsta0 and the Default desktop, configures log4net, and maps
 * Topshelf command-line definitions onto the engine's long option names. The engine is started on
 * a background task so the service start returns promptly. A faulted start is logged, then
 * followed by a best-effort Stop and a process exit.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Garvovex.Diagnostics;
using Garvovex.JaldaRex.Common.Utils;
using Topshelf;

namespace Garvovex.JaldaRex.Engine
{
    public class EngineWindowsService
    {
        /// <summary>
        /// Service name passed to Topshelf through SetServiceName below.
        /// </summary>
        public const string ServiceName = "GarvovexJaldaRexEngine";

        public static void Main(string[] args)
        {
            WindowStationAndDesktop.Current.SetWindowStation("Winsta0");
            WindowStationAndDesktop.Current.SetDesktop("Default");

            log4net.Config.XmlConfigurator.Configure();

            var log = NPLogManager.GetLogger("Garvovex.Reporting.Engine.EngineWindowsService");

            // Filled by Topshelf while it parses its own command line inside Run, and read later
            // when the service starts.
            var innerArgs = new List<string>();

            var rc = HostFactory.Run(x =>
            {
                // Each definition turns a Topshelf option such as -rabbitHost:value into the pair
                // --rabbitmq-host value for EngineService's parser.
                x.AddCommandLineDefinition("rabbitHost", rabbitHost => { innerArgs.Add("--rabbitmq-host"); innerArgs.Add(rabbitHost); });
                x.AddCommandLineDefinition("rabbitVirtualHost", rabbitVirtualHost => { innerArgs.Add("--rabbitmq-virtualhost"); innerArgs.Add(rabbitVirtualHost); });
                x.AddCommandLineDefinition("rabbitUsername", rabbitUsername => { innerArgs.Add("--rabbitmq-username"); innerArgs.Add(rabbitUsername); });
                x.AddCommandLineDefinition("rabbitPassword", rabbitPassword => { innerArgs.Add("--rabbitmq-password"); innerArgs.Add(rabbitPassword); });
                x.AddCommandLineDefinition("resolversCount", resolversCount => { innerArgs.Add("--resolvers-count"); innerArgs.Add(resolversCount); });
                x.AddCommandLineDefinition("connectingResolversCount", connectingResolversCount => { innerArgs.Add("--connecting-resolvers-count"); innerArgs.Add(connectingResolversCount); });

                x.Service<EngineService>(s =>
                {
                    s.ConstructUsing(name => new EngineService());
                    s.WhenStarted(tc =>
                    {
                        // Start runs off the service-control thread. The continuation fires only
                        // when it faults: it logs the error, attempts Stop while ignoring any
                        // exception, and exits the process with code 1.
                        Task.Factory.StartNew(() => tc.Start(innerArgs.ToArray()))
                            .ContinueWith(startTask =>
                            {
                                log.FatalFormat("Cannot start engine service: {0}", startTask.Exception);
                                try
                                {
                                    tc.Stop();
                                }
                                catch
                                {
                                }
                                Environment.Exit(1);
                            }, TaskContinuationOptions.OnlyOnFaulted);
                    });
                    s.WhenStopped(tc => tc.Stop());
                });
                x.RunAsLocalSystem();
                x.SetDescription("Garvovex JaldaRex Engine service");
                x.SetDisplayName("Garvovex JaldaRex Engine service");
                x.SetServiceName(ServiceName);
                x.StartAutomatically();
                x.UseLog4Net();
            });

            // Any Topshelf exit code other than Ok becomes an exception once Run returns.
            if (rc != TopshelfExitCode.Ok)
            {
                throw new Exception($"Topshelf was unable to start service, error code: {rc} ");
            }
        }
    }
}
