/*
 * Command-line settings for the scheduler, bound through CommandLine option attributes on top of
 * the shared Options base, including the RabbitMQ settings that IRabbitOptions requires. Many
 * setters clamp their input into a fixed range, so a stored value can differ from what was passed
 * in. BaseHostUri turns the host and port into an HTTP address, and GetUsage builds help text by
 * listing these same attributed options.
 */
using Garvovex.JaldaRex.Common.Configuration;
using Garvovex.JaldaRex.Common.Messaging.RabbitMQClient;
using System;
using CommandLine;
using CommandLine.Text;
using System.Diagnostics;

namespace Garvovex.JaldaRex.Scheduler
{
    public class Options : Garvovex.JaldaRex.Common.Configuration.Options, IRabbitOptions
    {
        /// <summary>
        /// Selects whether the scheduling algorithm tries to spread resolvers across active
        /// connections; the option's help text gives 0 as the default.
        /// </summary>
        public enum ConnectionFairness
        {
            /// <summary>
            /// The (1) algorithm will compute a solution trying to spread resolvers more easily across different active connections.
            /// </summary>
            Enabled = 0,
            /// <summary>
            /// Lets the algorithm place resolvers without the spreading preference.
            /// </summary>
            Disabled = 1,
        };

        /// <summary>
        /// Escalating levels of forced resolver closure. Each level from 1 to 3 widens when
        /// closures happen, from a fully idle system, to an idle connection, to a connection whose
        /// load is too low for its open resolvers.
        /// </summary>
        public enum ForceUnusedResolversClosure
        {
            Disabled = 0,
            OnlyIfSystemHasNoLoad = 1, // the (1) algorithm really closes resolvers only if the whole system doesn't have load at all and these are the spare ones in addition to needed ones; by default is Disabled
            /// <summary>
            /// Closes resolvers on a connection that has no load or requests, in addition to what
            /// level 1 does.
            /// </summary>
            OnlyForConnectionsWithNoLoad = 2,
            /// <summary>
            /// Closes resolvers on a connection whenever its load does not justify the number
            /// opened; the help text warns this can reduce performance most.
            /// </summary>
            AggressivelyBasedOnConnectionLoad = 3,
        };

        /// <summary>
        /// How the workload share shrinks from one resolver to the next on the same connection,
        /// starting from the second resolver.
        /// </summary>
        public enum ResolverGainDecrease
        {
            /// <summary>
            /// Gain ratio among subsequent resolvers (from the second one) is the same.
            /// </summary>
            Proportional = 0, 
            /// <summary>
            /// The second, third, etc. resolvers will have the same fraction of the prioritized weighted workload, while the first resolver will have a fraction determined by ResolverGainCoefficient parameter.
            /// </summary>
            ProportionalThenUniform = 1,
        };

        /// <summary>
        /// The golden ratio conjugate, (√5−1)/2. It is the default for ResolverGainCoefficient and
        /// already lies inside that setter's range of 0.51 to 0.99, so it is kept unchanged.
        /// </summary>
        private const double GoldenRatioConjugate = 0.6180339887498949;

        /// <summary>
        /// A null value makes the getter return a fixed fallback username instead.
        /// </summary>
        private string _rabbitUsername;
        private string _rabbitPassword;
        private double _resolverGainCoefficient;
        /// <summary>
        /// Stores a multiplier, not the percent that was entered; see the setter.
        /// </summary>
        private double _keepWorkingCoreOnConnectionGainPercent;
        private double _bufferedRequestsPercent;
        private int _lowerBoundForTotalBufferedRequests;
        private int _maxResolverBatchSize;
        private double _exceedingBufferedRequestsAllowedPercent;
        private int _minExceedingRequestAllowed;
        private int _maxRequestBufferSize;
        private double _reportTimeoutInMinutes;
        private double _searchTimeoutInMinutes;
        private double _generateCacheTimeoutInMinutes;
        private double _onDemandTimeoutInMinutes;

        /// <summary>
        /// Starts at the same value as the attribute default, so Port is valid even if the parser
        /// never assigns it.
        /// </summary>
        private int _port = 9090;

        [OptionAttribute("port", Default = 9090, Required = false,
             HelpText = "The port the engine service is listening on.")]

        public int Port
        {
            get { return _port; }
            set { _port = value; }
        }

        /// <summary>
        /// The wildcard default is replaced with the machine name when BaseHostUri builds an
        /// address.
        /// </summary>
        private string _host = "0.0.0.0";

        [OptionAttribute("host", Required = false,
            Default = "0.0.0.0",
            HelpText = "The server host name.")]
        public string Host
        {
            get { return _host; }
            set { _host = value; }
        }

        [OptionAttribute("engine-heartbeat", Default = 5000, Required = false,
            HelpText = "The heartbeat period ")]
        public int EngineHeartbeatMs { get; set; }

        /// <summary>
        /// At the defaults this equals 12 heartbeat periods (60000 / 5000) with no heartbeat before
        /// an engine counts as offline.
        /// </summary>
        [OptionAttribute("engine-heartbeat-offline-thresold", Default = 60000, Required = false,
            HelpText = "If last heartbeat is older than this thresold the engine is marked as offline")]
        public int EngineHeartbeatOfflineThresoldMs { get; set; }

        [OptionAttribute("execution-heartbeat-stuck-thresold", Default = 10000, Required = false,
            HelpText = "If last status update of an execution is older than this thresold the execution is marked as stuck")]
        public int ExecutionHeartbeatStuckThresoldMs { get; set; }

        /// <summary>
        /// Accepts a single host, host:port, or a comma-separated list of host:port nodes.
        /// </summary>
        [OptionAttribute("rabbitHost", Required = false,
            Default = "localhost",
            HelpText = "The RabbitMQ server host name. Default port is 5672. Config examples: myhost - 127.56.32.89:5672 - node1:port1,node2:port2,node3:port3")]
        public string RabbitHost { get; set; }

        [OptionAttribute("rabbitVirtualHost", Required = false,
            Default = "/",
            HelpText = "The RabbitMQ server virtual host.")]
        public string RabbitVirtualHost { get; set; }

        [OptionAttribute("rabbitUsername", Required = false,
            HelpText = "The RabbitMQ server username.")]
        public string RabbitUsername
        {
            get { return _rabbitUsername ?? "remote"; }
            set { _rabbitUsername = value; }
        }

        [OptionAttribute("rabbitPassword", Required = false,
            HelpText = "The RabbitMQ server password.")]
        public string RabbitPassword
        {
            get { return _rabbitPassword ?? "remote"; }
            set { _rabbitPassword = value; }
        }

        [CommandLine.OptionAttribute("bufferedRequestsPercent", Required = false, Default = 25, HelpText = "The percentage of total enqueued requests that can be buffered for each connection (this percentage is proportionally distributed between all the engines working on that connection).")]
        public double BufferedRequestsPercent {
            get { return _bufferedRequestsPercent; }
            // Values at or below zero become Double.Epsilon, and values above 100 become 100. For
            // example, -5 is stored as Double.Epsilon and 150 is stored as 100.
            set { _bufferedRequestsPercent = Math.Max(Double.Epsilon, Math.Min(value, 100d)); } // enforce value between (0, 100]
        }

        [CommandLine.OptionAttribute("maxRequestBufferSize", Required = false, Default = 2500, HelpText = "The upper bound of the size of each request buffer.")]
        public int MaxRequestBufferSize {
            get { return _maxRequestBufferSize; }
            // For an int only the lower bound has an effect: 0 or -10 is stored as 1.
            set { _maxRequestBufferSize = Math.Max(1, Math.Min(value, Int32.MaxValue)); } // enforce value between [1, Int32.MaxValue]
        }

        [CommandLine.OptionAttribute("lowerBoundForTotalBufferedRequests", Required = false, Default = 500, HelpText = "The lower bound of the total buffered request for a connection (proportionally distributed between all the engines working on that connection).")]
        public int LowerBoundForTotalBufferedRequests {
            get { return _lowerBoundForTotalBufferedRequests; }
            // Keeps the total at least 1; for example, 0 becomes 1.
            set { _lowerBoundForTotalBufferedRequests = Math.Max(1, Math.Min(value, Int32.MaxValue)); } // enforce value between [1, Int32.MaxValue]
        }

        [CommandLine.OptionAttribute("maxResolverBatchSize", Required = false, Default = 40, HelpText = "The upper bound for batch/chunk size for each resolver.")]
        public int MaxResolverBatchSize
        {
            get
            {
                return _maxResolverBatchSize;
            }
            set
            {
                // A batch size of 0 or less is raised to 1.
                _maxResolverBatchSize = Math.Max(1, Math.Min(value, int.MaxValue)); // boundary-checks enforcement between [1, Int32.MaxValue]
            }
        }

        [CommandLine.OptionAttribute("exceedingBufferedRequestsAllowedPercent", Required = false, Default = 15, HelpText = "The percentage of total buffered requests that can exceed the buffer size (this percentage is proportionally distributed between all the engines working on that connection). A value of 15% means that the buffered requests can exceeds at most by 15% the sum of the buffer max sizes.")]
        public double ExceedingBufferedRequestsAllowedPercent {
            get { return _exceedingBufferedRequestsAllowedPercent; }
            // Negative values become 0. There is no 100 cap, so more than 100% is allowed; for
            // example, 15 lets buffers hold up to 115% of their summed maximum sizes.
            set { _exceedingBufferedRequestsAllowedPercent = Math.Max(0d, Math.Min(value, Int32.MaxValue)); } // enforce value between [0, Int32.MaxValue]
        }

        [CommandLine.OptionAttribute("minExceedingRequestAllowed", Required = false, Default = 10, HelpText = "The lower bound of buffered requests that can exceed each buffer size.")]
        public int MinExceedingRequestAllowed {
            get { return _minExceedingRequestAllowed; }
            // A negative count becomes 0.
            set { _minExceedingRequestAllowed = Math.Max(0, Math.Min(value, Int32.MaxValue)); } // enforce value between [0, Int32.MaxValue]
        }

        [CommandLine.OptionAttribute("keep-working-core-on-connection-gain-percent", Required = false, Default = 15, HelpText = "The percental gain to keep a core working on currently allocated connection (e.g., a value of 10 means 10% gain).")]
        public double KeepWorkingCoreOnConnectionGainPercent {
            get { return _keepWorkingCoreOnConnectionGainPercent; }
            // Converts the percent into a factor of at least 1: 15 becomes 1.15, and -50 gives
            // 0.5, which is raised to 1. The getter returns this factor, not the original percent.
            set { _keepWorkingCoreOnConnectionGainPercent = Math.Max(1, Math.Min(1.0+value/100.0, Int32.MaxValue)); } // enforce value between [1, Max]
        }

        [CommandLine.OptionAttribute("connection-fairness-policy", Required = false, Default = ConnectionFairness.Enabled, HelpText = "Suggest to the scheduler algorithm to try to spread resolvers more easily across different active connections. It could be 0 (Enabled - default value) or 1 (Disabled).")]
        public ConnectionFairness ConnectionFairnessPolicy { get; set; }

        [CommandLine.OptionAttribute("resolver-gain-coefficient", Required = false, Default = GoldenRatioConjugate, HelpText = "The ratio that describes the gain of a opened resolver and a subsequent one on the same connection (for more than 1 resolvers for connection). It is enforced to be between (0.51 and 0.99).")]
        public double ResolverGainCoefficient {
            get { return _resolverGainCoefficient; }
            // 0.3 is raised to 0.51 and 1.5 is lowered to 0.99, which keeps each later resolver's
            // gain below the previous one's without reaching zero.
            set { _resolverGainCoefficient = Math.Max(0.51, Math.Min(value, 0.99)); }
        }

        [CommandLine.OptionAttribute("resolver-gain-decrease-policy", Required = false, Default = ResolverGainDecrease.Proportional, HelpText = "The policy to decrease resolvers' gain starting from the second opened resolver. If 0 (Proportional) the ratio among subsequent resolvers will be the same (except among last two). If 1 (ProportionalThenUniform) the second, third, etc. resolvers will have the same fraction of the prioritized weighted workload, while the first one have a fraction determined by ResolverGainCoefficient parameter.")]
        public ResolverGainDecrease ResolverGainDecreasePolicy { get; set; }

        /// <summary>
        /// When true, engine capacity grows step by step in multi-engine setups so that work
        /// spreads among engines.
        /// </summary>
        [CommandLine.OptionAttribute("incremental-engine-capacity", Required = false, Default = true, HelpText = "Increase engine capacity in an incremental way in multi-engine scenario. This helps spreading work among engines. Default value: true.")]
        public bool IncrementalEngineCapacityIncrease { get; set; }

        /// <summary>
        /// See ForceUnusedResolversClosure for what each level closes; level 0 closes a resolver
        /// only when current load makes that the best choice.
        /// </summary>
        [CommandLine.OptionAttribute("force-unused-resolvers-closure-policy", Required = false, Default = ForceUnusedResolversClosure.Disabled, HelpText = "Force unused resolvers closure when the system has no load at all, when a connection has no load or aggressively when there is not enough load on a connection to justify the resolvers currently opened on it. Forcing closures is generally suboptimal, but could be useful if engine machines have low RAM capability and/or in case of big local IxroRa documents. It could be 0 (a resolver will be closed only if it is the best option based on current load), 1 (as option 0 but in addition it closes all opened resolvers when the system does not have load/requests at all), 2 (as option 1 but also on a connection basis when a connection doesn't have load or requests) or 3 (force closures aggressively on a connection basis when a connection has not enough load to justify the number of resolvers opened on it). Disabled (0) is the default and recommended option. Other options, especially option 3, could cause a noticeble performance degrade.")]
        public ForceUnusedResolversClosure ForceUnusedResolversClosurePolicy { get; set; }

        /// <summary>
        /// Starts at the same value as the attribute default, 20000 ms, which is 20 seconds.
        /// </summary>
        private int _timeout = 20000;

        [CommandLine.OptionAttribute("timeout", Required = false, Default = 20000, HelpText = "Timeout at startup")]
        public int TimeoutMillis
        {
            get { return _timeout; }
            set { _timeout = value; }
        }

        /// <summary>
        /// Priority number used where a task has none of its own.
        /// </summary>
        [CommandLine.OptionAttribute("defaultTaskPriority", Required = false, Default = 500, HelpText = "Default task priority")]
        public int DefaultTaskPriority { get; set; }

        /// <summary>
        /// The default of 1800 seconds is 30 minutes.
        /// </summary>
        [OptionAttribute("cleanup-period", Default = 1800, Required = false, HelpText = "The clean-up frequency in seconds")]
        public int CleanupPeriodSec { get; set; }

        /// <summary>
        /// The default of 28800 seconds is 8 hours.
        /// </summary>
        [OptionAttribute("cleanup-period-hub", Default = 28800, Required = false, HelpText = "The clean-up frequency in seconds")]
        public int CleanupPeriodSecForHub { get; set; }

        /// <summary>
        /// The default of 86400 seconds is one day; files use the same period.
        /// </summary>
        [OptionAttribute("cleanup-period-execs", Default = 86400, Required = false, HelpText = "The clean-up frequency in seconds for task executions")]
        public int CleanupPeriodSecForExecutions { get; set; }

        [OptionAttribute("cleanup-period-files", Default = 86400, Required = false, HelpText = "The clean-up frequency in seconds for files")]
        public int CleanupPeriodSecForFiles { get; set; }

        [OptionAttribute("completed-days-to-keep", Default = 30, Required = false, HelpText = "The amount of days to keep a completed task/report")]
        public int CompletedDaysToKeep { get; set; }

        /// <summary>
        /// Aborted and failed items are kept for fewer days than completed ones, which default to
        /// 30.
        /// </summary>
        [OptionAttribute("aborted-days-to-keep", Default = 6, Required = false, HelpText = "The amount of days to keep an aborted or failed task/report")]
        public int AbortedDaysToKeep { get; set; }

        [OptionAttribute("loh-eval-period", Default = 30, Required = false, HelpText = "Memory evaluation period in minutes")]
        public double LohEvalPeriodMin { get; set; }

        /// <summary>
        /// The default of 720 minutes means at most 12 hours between large object heap compactions.
        /// </summary>
        [OptionAttribute("loh-max-comp-period", Default = 720, Required = false, HelpText = "Max interval between LOH compactions in minutes")]
        public double LohCompactionMaxPeriodMin { get; set; }

        /// <summary>
        /// Both memory thresholds are given as percentages: 20 for managed application memory and
        /// 85 for system memory.
        /// </summary>
        [OptionAttribute("loh-app-mem-threshold", Default = 20, Required = false, HelpText = "Application managed memory usage threshold in percentile")]
        public double LohCompactionAppMemoryThresholdPercentile { get; set; }

        [OptionAttribute("loh-sys-mem-threshold", Default = 85, Required = false, HelpText = "System memory usage threshold in percentile")]
        public double LohCompactionSysMemoryThresholdPercentile { get; set; }

        [OptionAttribute("report-timeout-minutes", Default = 720, Required = false, HelpText = "Report timeout in minutes. The default value is 12 hours.")]
        public double ReportTimeoutInMinutes
        {
            get { return _reportTimeoutInMinutes; }
            // Stored in minutes within 1 to 525600, where 525600 is one year (60 × 24 × 365). For
            // example, 0 becomes 1 and the default 720 is 12 hours.
            set { _reportTimeoutInMinutes = Math.Max(1, Math.Min(value, 525600d)); }
        }

        [OptionAttribute("search-value-timeout-minutes", Default = 10, Required = false, HelpText = "Field's value search timeout in minutes. The default value is 10 minutes.")]
        public double SearchFieldValueTimeoutInMinutes
        {
            get { return _searchTimeoutInMinutes; }
            // Capped at 1440 minutes, one day; values below 1 become 1.
            set { _searchTimeoutInMinutes = Math.Max(1, Math.Min(value, 1440d)); }
        }

        [OptionAttribute("generate-cache-timeout-minutes", Default = 720, Required = false, HelpText = "Generate cache timeout in minutes. The default value is 12 hours.")]
        public double GenerateCacheTimeoutInMinutes
        {
            get { return _generateCacheTimeoutInMinutes; }
            // Uses the same 1 to 525600 minute range as the report timeout.
            set { _generateCacheTimeoutInMinutes = Math.Max(1, Math.Min(value, 525600d)); }
        }

        [OptionAttribute("ondemand-timeout-minutes", Default = 120, Required = false, HelpText = "OnDemand request timeout in minutes. The default value is 2 hours.")]
        public double OnDemandTimeoutInMinutes
        {
            get { return _onDemandTimeoutInMinutes; }
            // The default of 120 minutes is 2 hours; the range is the same as the report timeout.
            set { _onDemandTimeoutInMinutes = Math.Max(1, Math.Min(value, 525600d)); }
        }


        /// <summary>
        /// Text shown over a chart whose selections are invalid.
        /// </summary>
        [OptionAttribute("empty-content-text", Required = false, Default = "Invalid selections", HelpText = "Overlay text to be shown if a chart has invalid selections applied")]
        public string DefaultEmptyContentText { get; set; }

        public Uri BaseHostUri
        {
            get
            {
                // The wildcard address must match exactly, while "localhost" matches in any letter
                // case. Both are replaced with the machine name, so the URI names this host rather
                // than a bind address.
                var host = Host.Equals("0.0.0.0") || Host.Equals("localhost", StringComparison.InvariantCultureIgnoreCase) ?
                    System.Net.Dns.GetHostName() : Host;

                var uri = new UriBuilder(Uri.UriSchemeHttp, host, Port);
                return uri.Uri;
            }
        }


        public string GetUsage()
        {
            var help = new HelpText { AdditionalNewLineAfterOption = true, AddDashesToOption = true };
            help.AddPreOptionsLine(string.Format("Usage: {0}", Process.GetCurrentProcess().MainModule));
            // Parsing an empty argument list gives a result holding only default values, which
            // AddOptions reads to list every attributed option.
            help.AddOptions(new Parser().ParseArguments<Options>(new string[0]));
            // The HelpText is returned as a string through its implicit conversion.
            return help;
        }
    }
}
