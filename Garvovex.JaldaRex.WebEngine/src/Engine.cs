using System;
using System.Collections.Generic;
using CommandLine;
using log4net.Config;
using Garvovex.JaldaRex.Common.Utils;
using Topshelf;
using Topshelf.Runtime;
using System.Configuration;
using System.Threading.Tasks;

namespace Garvovex.JaldaRex.WebEngine
{
    public class Engine
    {
        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(Engine));
        private Starter _starter;

        /// <summary>
        /// Starts the service.
        /// </summary>
        public void Start(string[] args)
        {
            try
            {
                _log.Info("The service is starting");

                // Create the starter with the new structure, passing configuration settings.
                _starter = new Starter(ConfigurationManager.AppSettings, _log);

                // All the settings are now read and plugged into the new structure.
                _starter.Start(args);
                _log.Info(string.Format("The service is ready at {0}:{1}", _starter.GetOptions().Host, _starter.GetOptions().Port));
            }
            catch (Exception e)
            {
                _log.Error("Error starting the service", e);
                throw;
            }
       }

        /// <summary>
        /// Stops the service.
        /// </summary>
        public void Stop()
        {
            try
            {
                _log.Info("The service is stopping.");
                if (_starter != null)
                    _starter.Stop();
                _log.Info("The service has stopped.");
            }
            catch (Exception e)
            {
                _log.Error("Error stopping the service", e);
                throw;
            }
        }

        /// <summary>
        /// Creates and starts the service.
        /// </summary>
        /// <param name="args"> Arguments that the host passes to the service when it starts in <code>string[]</code>
        /// <example>
        ///     For instance, args[0] could serve as service name
        /// </example>
        /// </param>
        public static void Main(string[] args)
        {
            try
            {
                XmlConfigurator.Configure();

                var innerArgs = new List<string>();

                var exitCode = HostFactory.Run(x =>
                {
                    x.UseLog4Net();

                    // This piece of code gets invoked if there are any command line parameters specifed. They are added to list.
                    // The list is then parsed at a later stage.
                    // The parameters that are allowed here are:
                    // --pg-host -- this defines the host name of the PostgreSQL server.
                    // --pg-database -- this defines the database we're connecting to.
                    // --rabbitmq-host -- this defines the host name of the RabbitMQ server.

                    // The assumption is that we're running as a service, so the entire topshelf is running in windows.
                    // all command line parameters are caught here, using host factory.
                    // We based our solution on the sample provided in 
                    // https://github.com/Topshelf/Topshelf/blob/master/src/Topshelf.Samples/Topshelf.Samples.ServiceArguments/Program.cs
                    // for more details please check the above references.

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

                    x.AddCommandLineDefinition("rabbitHost", rabbitHost =>
                    {
                        innerArgs.Add("--rabbitmq-host");
                        innerArgs.Add(rabbitHost);
                    });

                    x.Service<Engine>(s =>
                    {
                        s.ConstructUsing(name => new Engine());
                        s.WhenStarted((en, hc) => 
                        {
                            Task.Factory.StartNew(() => en.Start(innerArgs.ToArray()))
                                .ContinueWith(t =>
                                {
                                    _log.Error("The service failed to start and will be stopped", t.Exception);
                                    hc.Stop();
                                }, TaskContinuationOptions.OnlyOnFaulted);
                            return true;
                        });
                        
                        s.WhenStopped(en => en.Stop());
                    });

                    x.RunAsLocalSystem();

                    // start the service automatically
                    x.StartAutomatically();

                    x.SetDescription("Garvovex JaldaRex Web Engine");
                    x.SetDisplayName("Garvovex JaldaRex Web Engine");
                    x.SetServiceName("GarvovexJaldaRexWebEngine");
                });

                // Service stops incorrectly. Throw an exception. This will
                // trigger a service failure and a restart event will be issued.
                if (exitCode != TopshelfExitCode.Ok)
                {
                    throw new Exception(string.Format("Unable to start service, cause: {0}", exitCode.ToString()));
                }
            }
            catch (Exception e)
            {
                _log.Error("Error configuring the service", e);
                throw;
            }
        }
    }
}
