/*
 * Command-line options for the engine, parsed by CommandLineParser and also registered as the
 * common Options and IRabbitOptions. Several properties clamp their input or derive a default from
 * another property. The clamping setters read ResolversCount at the moment they run, so their
 * stored values depend on the order of assignment.
 */
using System;
using CommandLine;
using CommandLine.Text;
using Garvovex.JaldaRex.Common.Messaging.RabbitMQClient;

namespace Garvovex.JaldaRex.Engine
{
    public class Options : Common.Configuration.Options, IRabbitOptions
    {
        private string _rabbitUsername;
        private string _rabbitPassword;
        /// <summary>
        /// Default startup timeout in milliseconds, matching the option's Default.
        /// </summary>
        private int _timeout = 20000;
        /// <summary>
        /// The resolver count defaults to the machine's processor count when it is not set.
        /// </summary>
        private int _resolversCount = Environment.ProcessorCount;
        /// <summary>
        /// Null means unset, and the getter then supplies the default; the same applies to
        /// _responseDispatchersCount.
        /// </summary>
        private int? _connectingResolversCount;
        private int? _responseDispatchersCount;
        /// <summary>
        /// Starts at 0; parsing applies the option default of 5.
        /// </summary>
        private int _minExceedingBatchRequestAllowed;

        //Properties

        [Option("port", Default = 9091, Required = false, HelpText = "The port the engine service is listening on.")]
        public int Port { get; set; }

        [Option("host", Required = false, Default = "localhost", HelpText = "The server host name.")]
        public string Host { get; set; }

        [Option("rabbitmq-host", Required = false, Default = "localhost", HelpText = "The RabbitMQ server host name. Default port is 5672. Config examples: myhost - 127.56.32.89:5672 - node1:port1,node2:port2,node3:port3")]
        public string RabbitHost { get; set; }

        [Option("rabbitmq-virtualhost", Required = false, Default = "/", HelpText = "The RabbitMQ server virtual host.")]
        public string RabbitVirtualHost { get; set; }

        [Option("rabbitmq-username", Required = false, HelpText = "The RabbitMQ server username.")]
        public string RabbitUsername
        {
            // Falls back to a fixed default user name when none was supplied.
            get { return _rabbitUsername ?? "remote"; }
            set { _rabbitUsername = value; }
        }

        [Option("rabbitmq-password", Required = false, HelpText = "The RabbitMQ server password.")]
        public string RabbitPassword
        {
            // Falls back to a fixed default when none was supplied.
            get { return _rabbitPassword ?? "RABBITMQ_PASSWORD_PLACEHOLDER"; }
            set { _rabbitPassword = value; }
        }
        
        [Option("timeout", Required = false, Default = 20000, HelpText = "Timeout at statup")]
        public int TimeoutMillis
        {
            get { return _timeout; }
            set { _timeout = value; }
        }

        [Option("debug", Required = false, Default = false)]
        public bool Debug { get; set; }

        [Option("response-dispatchers-count", Required = false)]
        public int ResponseDispatchersCount
        {
            // When unset, this is half the resolvers rounded up: 8 resolvers give 4 dispatchers
            // and 5 give 3.
            get { return _responseDispatchersCount ?? (int)Math.Ceiling(_resolversCount / 2d); }
            // Clamped to 1..ResolversCount using ResolversCount as it stands when assigned: 10
            // with 4 resolvers stores 4, and 0 stores 1.
            set { _responseDispatchersCount = Math.Min(ResolversCount, Math.Max(1, value)); }
        }

        [Option("allow-batch-work-stealing", Required = false, Default = true)]
        public bool AllowBatchWorkStealing { get; set; }

        [Option("min-exceeding-batch-request-allowed", Required = false, Default = 5)]
        public int MinExceedingBatchRequestAllowed
        {
            get { return _minExceedingBatchRequestAllowed; }
            // Negative values are stored as 0.
            set { _minExceedingBatchRequestAllowed = Math.Max(0, value); }
        }

        [Option("resolvers-count", Required = false, HelpText = "Maximum number of resolvers")]
        public int ResolversCount
        {
            get { return _resolversCount; }
            // Values below 1 are raised to 1.
            set { _resolversCount = Math.Max(1, value); }
        }

        [Option("connecting-resolvers-count", Required = false, HelpText = "Maximum number of concurrent connecting resolvers")]
        public int ConnectingResolversCount
        {
            // Defaults to a single connecting resolver when unset.
            get { return _connectingResolversCount ?? 1; }
            // Clamped to 1..ResolversCount like ResponseDispatchersCount: 3 with 2 resolvers
            // stores 2.
            set { _connectingResolversCount = Math.Min(ResolversCount, Math.Max(1, value)); }
        }

        //Methods
        
        public string GetUsage()
        {
            // Builds help text with dashes and a blank line after each option, listing the options
            // found by parsing an empty argument list; the HelpText is returned through its string
            // conversion.
            var help = new HelpText
            {
                AdditionalNewLineAfterOption = true,
                AddDashesToOption = true
            };

            // The usage line shows the current process's main module.
            help.AddPreOptionsLine(string.Format("Usage: {0}", System.Diagnostics.Process.GetCurrentProcess().MainModule));
            help.AddOptions(new Parser().ParseArguments<Options>(new string[0]));
            return help;
        }

    }

}
