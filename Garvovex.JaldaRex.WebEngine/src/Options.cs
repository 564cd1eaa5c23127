/*
 * These are the command-line options for the web engine, which the CommandLine library fills from
 * the Option attributes. The class extends the shared Options base and supplies the RabbitMQ
 * connection settings through IRabbitOptions. Each attribute gives the long name, the default and
 * whether the option is required. In this class only the two proxy executable paths are required,
 * so a parse without them reports an error. GetUsage builds help text from the same attribute
 * metadata.
 */
using CommandLine;
using CommandLine.Text;
using Garvovex.JaldaRex.Common.Configuration;
using System.Diagnostics;
using Garvovex.JaldaRex.Common.Messaging.RabbitMQClient;

namespace Garvovex.JaldaRex.WebEngine
{
    public class Options : Garvovex.JaldaRex.Common.Configuration.Options, IRabbitOptions
    {

        [Option("rabbitmq-host", Required = false, Default = "localhost", HelpText = "The RabbitMQ server host name.")]
        public string RabbitHost { get; set; }

        [Option("rabbitmq-virtualhost", Required = false, Default = "/", HelpText = "The RabbitMQ virtualhost.")]
        public string RabbitVirtualHost { get; set; }

        /// <summary>
        /// This backing field has no Default in the attribute, so the getter returns "remote"
        /// whenever the option was not given or was set to null.
        /// </summary>
        private string _rabbitUsername;
        [Option("rabbitmq-username", Required = false, HelpText = "The RabbitMQ username.")]
        public string RabbitUsername { 
            get
            {
                return _rabbitUsername ?? "remote";
            }
            set
            {
                _rabbitUsername = value;
            }
        }

        /// <summary>
        /// This follows the same pattern as the username, so a null password reads back as
        /// "remote".
        /// </summary>
        private string _rabbitPassword;
        [Option("rabbitmq-password", Required = false, HelpText = "The RabbitMQ password.")]
        public string RabbitPassword {
            get {
                return _rabbitPassword ?? "remote";
            }
            set {
                _rabbitPassword = value;
            }
        }



        [Option("api-web-path", Required = false, Default = "npe", HelpText = "The HTTP sub-path used by the engine.")]
        public string WebPath { get; set; }

        [Option("host", Required = false, Default = "localhost", HelpText = "The server host name.")]
        public string Host { get; set; }

        /// <summary>
        /// The main API port defaults to 4996, and the proxy ports (4994, 4993) and the Windows
        /// authentication port (4995) default to the values just below it. Moving one of them may
        /// need the others changed to avoid a clash.
        /// </summary>
        [Option("port", Default = 4996, Required = false, HelpText = "The port the engine service is listening on.")]
        public int Port { get; set; }

        /// <summary>
        /// This switch defaults to false, and its help text says that true means the service does
        /// not start the newsstand proxy.
        /// </summary>
        [Option("newsstand-proxy-off", Default = false, Required = false, HelpText = "Whether the proxy is not started by the service.")]
        public bool NewsstandProxyOff { get; set; }

        [Option("newsstand-proxy-port", Default = 4994, Required = false, HelpText = "The port the proxy is listening on.")]
        public int NewsstandProxyHttpPort { get; set; }

        [Option("newsstand-proxy-path", Required = true, HelpText = "The path to the proxy executable.")]
        public string NewsstandProxyPath { get; set; }

        /// <summary>
        /// The proxy gets its arguments as one string. The escaped backslash in .\\src reaches the
        /// process as .\src.
        /// </summary>
        [Option("newsstand-proxy-args", Required = false, Default = "-importPath garvovex.com/newsstandproxy -srcPath .\\src -runMode prod",
            HelpText = "The arguments to feed the proxy executable with.")]
        public string NewsstandProxyArgs { get; set; }

        /// <summary>
        /// This is the webconsole counterpart of the newsstand proxy switch and also defaults to
        /// false.
        /// </summary>
        [Option("webconsole-proxy-off", Default = false, Required = false, HelpText = "Whether the proxy is not started by the service.")]
        public bool WebconsoleProxyOff { get; set; }

        [Option("webconsole-proxy-port", Default = 4993, Required = false, HelpText = "The port the proxy is listening on.")]
        public int WebconsoleProxyHttpPort { get; set; }

        [Option("webconsole-proxy-path", Required = true, HelpText = "The path to the proxy executable.")]
        public string WebconsoleProxyPath { get; set; }

        /// <summary>
        /// The webconsole defaults follow the newsstand pattern with their own import path.
        /// </summary>
        [Option("webconsole-proxy-args", Required = false, Default = "-importPath garvovex.com/webconsoleproxy -srcPath .\\src -runMode prod",
            HelpText = "The arguments to feed the proxy executable with.")]
        public string WebconsoleProxyArgs { get; set; }

        [Option("scheduler-host", Required = false, Default = "localhost", HelpText = "The scheduler server host name.")]
        public string SchedulerHost { get; set; }

        [Option("scheduler-port", Required = false, Default = 9090, HelpText = "The scheduler server port.")]
        public int SchedulerPort { get; set; }

        [Option("win-auth-port", Default = 4995, Required = false, HelpText = "The port the Windows authentication service is listening on.")]
        public int WindowsAuthenticationPort { get; set; }

        /// <summary>
        /// The default of 10000 milliseconds is 10 seconds.
        /// </summary>
        [Option("timeoutmsec", Default = 10000, Required = false, HelpText = "The timeout in milliseconds.")]
        public int TimeoutMsec { get; set; }

        /// <summary>
        /// The value is in bytes and must fit an int; the default of 209700000 bytes is about 200
        /// MiB (209700000 / 1048576 ≈ 200).
        /// </summary>
        [Option("max-request-length", Default = 209700000, Required = false, HelpText = "The maximum request size in bytes.")]
        public int MaxRequestLength { get; set; }

        /// <summary>
        /// Google OAuth2 authentication fields
        /// </summary>
        [Option("auth-google-enabled", Required = false, Default = false, HelpText = "Enable Google OAuth 2.0 authentication")]
        public bool GoogleAuthEnabled { get; set; }

        [Option("auth-google-client-id", Required = false, Default = "",
            HelpText = "The Google Client Id (obtained from Google APIs console) used in Google OAuth 2.0 authentication")]
        public string GoogleAuthClientId { get; set; }

        [Option("auth-google-client-secret", Required = false, Default = "",
            HelpText = "The Google Client Secret (obtained from Google APIs console) used in Google OAuth 2.0 authentication")]
        public string GoogleAuthClientSecret { get; set; }

        public string GetUsage()
        {
            // AddDashesToOption prefixes each long name with two dashes in the listing, and
            // AdditionalNewLineAfterOption puts a blank line after each entry.
            var usage = new HelpText
            {
                AdditionalNewLineAfterOption = true,
                AddDashesToOption = true  
            };
            usage.AddPreOptionsLine(string.Format("Usage: {0} --service-port 9001 --proxy-port 9000", Process.GetCurrentProcess().MainModule));
            // AddOptions reads the option metadata of the Options type through the parser result,
            // so an empty argument list is enough to list every option with its help text.
            usage.AddOptions(new Parser().ParseArguments<Options>(new string[0]));
            // The HelpText converts implicitly to the string that is returned.
            return usage;
        }
    }
}
