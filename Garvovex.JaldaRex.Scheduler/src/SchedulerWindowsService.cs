/*
 * Runs the scheduler as a Topshelf Windows service. Custom Topshelf command-line switches are
 * translated into the double-dash option names that SchedulerHttpService parses, collected in
 * innerArgs, and passed to Start when the service starts. Stop is wired to the service stop event.
 * If Start fails, the failure is logged, Stop is attempted, and the process exits with code 1. A
 * non-zero Topshelf exit code from Run is turned into an exception.
 */
using Topshelf;
using Topshelf.Log4Net;
using log4net.Config;
using Garvovex.JaldaRex.Common.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Garvovex.JaldaRex.Scheduler
{
  public class SchedulerWindowsService
  {
    
        public const string ServiceName = "GarvovexJaldaRexScheduler";
       
        public static void Main(string[] args)
        {            
           
            // log4net must be configured from the application config before any logger is
            // obtained.
            XmlConfigurator.Configure();

            var _log = NPLogManager.GetLogger(typeof(SchedulerWindowsService));

            // The definition callbacks fill this list while Topshelf parses its command line. The
            // start callback reads it later through the same captured list.
            List<string> innerArgs = new List<string>();

            var result = HostFactory.Run(x =>
            {
                x.AddCommandLineDefinition("port", port =>
                    {
                        innerArgs.Add("--port");
                        innerArgs.Add(port);
                    });

                x.AddCommandLineDefinition("rabbitHost", rabbitHost =>
                {
                    innerArgs.Add("--rabbitHost");
                    innerArgs.Add(rabbitHost);
                });

                x.AddCommandLineDefinition("host", host =>
                {
                    innerArgs.Add("--host");
                    innerArgs.Add(host);
                });

                // The switch name differs from the option it produces: -rootfolderpath:X becomes
                // "--filestorage-rootfolderpath X".
                x.AddCommandLineDefinition("rootfolderpath", mock =>
                {
                    innerArgs.Add("--filestorage-rootfolderpath");
                    innerArgs.Add(mock);
                });

                x.AddCommandLineDefinition("pgHost", pgHost =>
                {
                    innerArgs.Add("--pg-host");
                    innerArgs.Add(pgHost);
                });

                x.AddCommandLineDefinition("pgDatabase", pgDatabase =>
                {
                    innerArgs.Add("--pg-database");
                    innerArgs.Add(pgDatabase);
                });

                x.AddCommandLineDefinition("keepWorkingCoreOnConnectionGainPercent", keepWorkingCoreOnConnectionGainPercent =>
                {
                    innerArgs.Add("--keep-working-core-on-connection-gain-percent");
                    innerArgs.Add(keepWorkingCoreOnConnectionGainPercent);
                });

                x.AddCommandLineDefinition("connectionFairnessPolicy", connectionFairnessPolicy =>
                {
                    innerArgs.Add("--connection-fairness-policy");
                    innerArgs.Add(connectionFairnessPolicy);
                });

                x.Service<SchedulerHttpService>(s =>
                {
                    s.ConstructUsing(name => new SchedulerHttpService());
                    s.WhenStarted(tc =>
                    {
                        // Start runs on a background task, so the Topshelf start callback returns
                        // without waiting for the container build and server open.
                        System.Threading.Tasks.Task.Factory.StartNew(() => tc.Start(innerArgs.ToArray()))
                              .ContinueWith(startTask =>
                              {
                                  // Runs only when Start threw; startTask.Exception wraps that
                                  // exception.
                                  _log.FatalFormat("Cannot start scheduler service: {0}", startTask.Exception.Message);
                                  try
                                  {
                                      // Stop may itself fail on a half-started service, so its
                                      // exceptions are swallowed to make sure the process exit is
                                      // reached.
                                      tc.Stop();
                                  }
                                  catch
                                  {
                                      //nevermind
                                  }
                                  Environment.Exit(1);
                              }, TaskContinuationOptions.OnlyOnFaulted);
                    });
                    s.WhenStopped(tc => tc.Stop());
                });

                x.RunAsLocalSystem();
                x.SetDescription("Garvovex JaldaRex Scheduler service");
                x.SetDisplayName("Garvovex JaldaRex Scheduler service");
                x.SetServiceName(ServiceName);
                x.StartAutomatically();
                x.UseLog4Net();
            });

            // Converts the Topshelf exit-code enum to its underlying integer value; zero means
            // success.
            var exitCode = (int)Convert.ChangeType(result, result.GetTypeCode());

            if (exitCode != 0)
            {

               throw new Exception(string.Format("Unable to start service, cause: {0}", result.ToString()));
            }
        }
    
  }
}
