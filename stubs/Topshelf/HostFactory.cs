// Stands in for Topshelf's HostFactory, HostConfigurator, ServiceConfigurator<T>, HostControl and TopshelfExitCode:
// the service runs as a console program until Ctrl-C or SIGTERM.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Topshelf
{
    /// <summary>
    /// Runs one configured service as a console program: HostFactory.Run builds a HostConfigurator,
    /// lets the caller configure it and applies the "-name:value" switches. It then starts the
    /// service and blocks until Ctrl-C, SIGTERM or HostControl.Stop, then stops the service.
    /// Topshelf can also install the service and run it under the Windows service control manager;
    /// this host always stays in the console, and its only exit codes are Ok and AbnormalExit.
    /// </summary>
    public enum TopshelfExitCode
    {
        Ok = 0,
        AbnormalExit = 1
    }

    public static class HostFactory
    {
        /// <summary>
        /// Configures the host, applies the command line (the process arguments), starts the service,
        /// waits for Ctrl-C or SIGTERM and stops it.
        /// </summary>
        public static TopshelfExitCode Run(Action<HostConfigurator> configure)
        {
            return Run(configure, Environment.GetCommandLineArgs().Skip1(), null);
        }

        private static TopshelfExitCode Run(Action<HostConfigurator> configure, string[] args, WaitHandle stopSignal)
        {
            var host = new HostConfigurator();
            configure(host);
            try
            {
                host.ApplyCommandLine(args);
            }
            catch (ArgumentException e)
            {
                host.Log.Error(e.Message);
                return TopshelfExitCode.AbnormalExit;
            }
            return host.RunService(stopSignal);
        }

        private static string[] Skip1(this string[] args)
        {
            var rest = new string[Math.Max(0, args.Length - 1)];
            Array.Copy(args, 1, rest, 0, rest.Length);
            return rest;
        }
    }

    public class HostConfigurator : Runtime.HostSettings
    {
        private readonly Dictionary<string, Action<string>> _definitions =
            new Dictionary<string, Action<string>>(StringComparer.OrdinalIgnoreCase);
        private Func<ServiceRunner> _service;

        internal HostLog Log { get; set; } = new HostLog();

        public string ServiceName { get; private set; }
        public string DisplayName { get; private set; }
        public string Description { get; private set; }

        public void AddCommandLineDefinition(string name, Action<string> action)
        {
            _definitions[name] = action;
        }

        public void Service<T>(Action<ServiceConfigurator<T>> configure) where T : class
        {
            var configurator = new ServiceConfigurator<T>();
            configure(configurator);
            _service = () => configurator.CreateRunner(ServiceName);
        }

        public void SetServiceName(string name) => ServiceName = name;
        public void SetDisplayName(string name) => DisplayName = name;
        public void SetDescription(string description) => Description = description;

        /// <summary>Service account and start mode mean nothing for a console program.</summary>
        public void RunAsLocalSystem() { }
        public void StartAutomatically() { }

        /// <summary>
        /// Topshelf syntax: "-name:value" or "-name value" for a definition; verbs (run, install, ...)
        /// and "--" arguments are not definitions.
        /// </summary>
        internal void ApplyCommandLine(string[] args)
        {
            for (var i = 0; i < args.Length; i++)
            {
                var arg = args[i];
                // Topshelf treats verbs such as install, uninstall, start and stop as commands.
                // Here, every argument that is not taken as a switch, except run, is only logged
                // as a warning and skipped.
                if (!arg.StartsWith("-") || arg.StartsWith("--"))
                {
                    if (!string.Equals(arg, "run", StringComparison.OrdinalIgnoreCase))
                        Log.Warn($"Ignoring command-line argument '{arg}'");
                    continue;
                }

                var body = arg.Substring(1);
                var colon = body.IndexOf(':');
                string name, value;
                if (colon >= 0)
                {
                    name = body.Substring(0, colon);
                    value = body.Substring(colon + 1);
                }
                else
                {
                    name = body;
                    if (i + 1 >= args.Length)
                        throw new ArgumentException($"Command-line switch '{arg}' has no value");
                    value = args[++i];
                }

                Action<string> action;
                if (!_definitions.TryGetValue(name, out action))
                    throw new ArgumentException($"Unknown command-line switch '-{name}'");
                action(value);
            }
        }

        internal TopshelfExitCode RunService(WaitHandle stopSignal)
        {
            if (_service == null)
            {
                Log.Error("No service was configured");
                return TopshelfExitCode.AbnormalExit;
            }

            var runner = _service();
            var stop = stopSignal ?? WaitForConsoleStop();
            runner.Control = new HostControl(() => ((EventWaitHandle)stop).Set());
            Log.Info($"Starting {DisplayName ?? ServiceName}");
            try
            {
                runner.Start();
            }
            catch (Exception e)
            {
                Log.Error($"The service {ServiceName} failed to start: {e}");
                return TopshelfExitCode.AbnormalExit;
            }

            Log.Info($"{ServiceName} is running; press Ctrl-C to stop");
            stop.WaitOne();

            Log.Info($"Stopping {ServiceName}");
            try
            {
                runner.Stop();
            }
            catch (Exception e)
            {
                Log.Error($"The service {ServiceName} failed to stop: {e}");
                return TopshelfExitCode.AbnormalExit;
            }
            Log.Info($"{ServiceName} stopped");
            return TopshelfExitCode.Ok;
        }

        private static WaitHandle WaitForConsoleStop()
        {
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            try
            {
                WatchUnixSignals(stop);
            }
            catch (Exception)
            {
                // Not on Mono/Unix: Ctrl-C alone stops the program.
            }
            return stop;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WatchUnixSignals(ManualResetEvent stop)
        {
            var signals = new[]
            {
                new Mono.Unix.UnixSignal(Mono.Unix.Native.Signum.SIGTERM),
                new Mono.Unix.UnixSignal(Mono.Unix.Native.Signum.SIGINT)
            };
            new Thread(() =>
            {
                Mono.Unix.UnixSignal.WaitAny(signals);
                stop.Set();
            }) { IsBackground = true, Name = "Topshelf signal watcher" }.Start();
        }
    }

    public class ServiceConfigurator<T> where T : class
    {
        private Func<string, T> _factory;
        private Func<T, HostControl, bool> _started;
        private Action<T> _stopped;

        public void ConstructUsing(Func<string, T> factory) => _factory = factory;
        public void WhenStarted(Action<T> started) => _started = (service, control) => { started(service); return true; };
        public void WhenStarted(Func<T, HostControl, bool> started) => _started = started;
        public void WhenStopped(Action<T> stopped) => _stopped = stopped;

        internal ServiceRunner CreateRunner(string serviceName)
        {
            if (_factory == null)
                throw new InvalidOperationException("ConstructUsing was not called");
            T service = null;
            ServiceRunner runner = null;
            return runner = new ServiceRunner(
                () =>
                {
                    service = _factory(serviceName);
                    if (_started != null && !_started(service, runner.Control))
                        throw new InvalidOperationException("The service refused to start");
                },
                () => _stopped?.Invoke(service));
        }
    }

    internal class ServiceRunner
    {
        public readonly Action Start;
        public readonly Action Stop;
        public HostControl Control;

        public ServiceRunner(Action start, Action stop)
        {
            Start = start;
            Stop = stop;
        }
    }

    /// <summary>Lets a started service stop its host.</summary>
    public class HostControl
    {
        /// <summary>
        /// Topshelf's HostControl is an interface that also offers RequestAdditionalTime and
        /// Restart. This class can only stop the host, by setting the wait handle that RunService
        /// blocks on.
        /// </summary>
        private readonly Action _stop;

        internal HostControl(Action stop) => _stop = stop;

        public void Stop() => _stop();
    }

    /// <summary>Host messages: the console until UseLog4Net hands them to log4net.</summary>
    internal class HostLog
    {
        public virtual void Info(string message) => Console.WriteLine(message);
        public virtual void Warn(string message) => Console.Error.WriteLine(message);
        public virtual void Error(string message) => Console.Error.WriteLine(message);
    }
}
