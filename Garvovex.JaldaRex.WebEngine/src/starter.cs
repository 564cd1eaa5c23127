/*
 * Boots the web engine. Configuration values are merged into the command line as defaults, and the
 * options are parsed from the result. Start then launches up to two external proxy processes,
 * applies the component licenses and builds the Autofac container. Finally it opens two
 * self-hosted Web API servers, a Windows (NTLM) login server and then the main API server; both
 * share one dependency resolver and the same JSON settings. If licensing, container building or
 * opening a server fails, Start kills the proxies it launched and rethrows. Stop kills the proxies
 * and then closes the Windows login server before the main server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Http;
using System.Web.Http.Filters;
using System.Web.Http.Routing;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Collections.Specialized;
using CommandLine;
using Autofac;
using System.Web.Http.Dispatcher;
using Autofac.Integration.WebApi;
using Garvovex.JaldaRex.WebEngine.Serialization;
using Garvovex.JaldaRex.WebEngine.Security;
using Garvovex.JaldaRex.Repo.Service;
using AutoMapper;
using Garvovex.JaldaRex.WebEngine.License;
using Garvovex.JaldaRex.WebEngine.Swagger;
using Garvovex.JaldaRex.WebEngine.ExceptionHandling;
using Garvovex.JaldaRex.WebEngine.Cors;
using Garvovex.JaldaRex.Repo;
using Garvovex.JaldaRex.Repo.Utils;
using Garvovex.JaldaRex.Common.Utils;
using System.Web.Http.SelfHost;
using System.Web.Http.ModelBinding;
using Swashbuckle.Application;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using NodaTime.Serialization.JsonNet;

namespace Garvovex.JaldaRex.WebEngine
{
    public class Starter
    {
        /// <summary>
        /// Settings used as defaults for any option that is not given on the command line.
        /// </summary>
        private readonly NameValueCollection _configValues;
        /// <summary>
        /// Set by Start from the parsed arguments, or a default Options if parsing fails; Stop
        /// reads its TimeoutMsec.
        /// </summary>
        private Options _options;
        private readonly NPLog _log;
        /// <summary>
        /// Main API server; null until Start has created it, in which case Stop returns early.
        /// </summary>
        private HttpSelfHostServer _server;
        /// <summary>
        /// Assigned inside CreateWindowsAuthenticationServer itself, not by Start; closed before
        /// the main server in Stop.
        /// </summary>
        private HttpSelfHostServer _winAuthenticationServer;
        /// <summary>
        /// Proxy processes launched by Start; killed when startup fails and on Stop.
        /// </summary>
        private readonly List<Process> _proxies = new List<Process>();

        /// <summary>
        /// Shared by the JSON and JSONP formatters of both servers. It writes camel-case property
        /// names and handles NodaTime LocalDateTime and Instant values. DateParseHandling.None
        /// keeps date-like strings as strings instead of turning them into DateTime, and output is
        /// compact.
        /// </summary>
        private readonly JsonSerializerSettings _jsonSerializerSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            Converters =
            {
                NodaConverters.LocalDateTimeConverter,
                NodaConverters.InstantConverter
            },
            DateParseHandling = DateParseHandling.None,
            Formatting = Newtonsoft.Json.Formatting.None
        };

        /// <summary>
        /// Resolved in CreateServer, so it stays null until Start has reached that point.
        /// </summary>
        private ILicenseService _licenseService;

        /// <summary>
        /// Only stores its arguments; no options exist until Start runs.
        /// </summary>
        public Starter(NameValueCollection configValues, NPLog logger)
        {
            _configValues = configValues;
            _log = logger;
        }

        /// <summary>
        /// Returns null before Start has parsed the arguments.
        /// </summary>
        public Options GetOptions()
        {
            return _options;
        }

        /// <summary>
        /// Steps run in a fixed order: merge arguments, parse options, start proxies, apply
        /// licenses, build the container, open the Windows server and then the main server.
        /// </summary>
        public void Start(string[] args)
        {
            List<string> argsList = args.ToList();
            // Example: args ["--Port=8080"] with config Port=9000 and Host=localhost skips Port
            // and appends "--Host" "localhost". The comparison is ordinal, so an argument written
            // as "--port" does not count as "--Port".
            foreach (string key in _configValues)
            {
                // The key counts as given only when an argument is exactly "--key" or starts with
                // "--key=", and then its config value is skipped.
                if (!args.Any(s => s == "--" + key || s.StartsWith("--" + key + "=", StringComparison.Ordinal)))
                {
                    // Key and value go in as separate tokens after the user's arguments; a null
                    // config value is formatted as an empty string.
                    argsList.Add("--" + key);
                    argsList.Add(string.Format("{0}", _configValues.Get(key)));
                }
            }

            //force TLS1.2 and TLS1.1
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11;

            // Parses the real arguments together with the merged config defaults.
            var parsed = Parser.Default.ParseArguments<Options>(argsList.ToArray());
            // On a parse failure the cast yields null and a default Options is used. Startup then
            // goes on with defaults, and only the log records the failure.
            _options = (parsed as Parsed<Options>)?.Value ?? new Options();
            if (parsed.Tag != ParserResultType.Parsed)
            {
                _log.Error("Some arguments could not be parsed.");
                _log.Info("Use --help for help with the command line arguments.");
            }

            // A null result (executable not found) or a process that has already exited right
            // after launch aborts startup. This check lies outside the try, so the catch below
            // does not run for it.
            if (!_options.NewsstandProxyOff)
            {
                var proxy = StartProxy(_options.NewsstandProxyPath, _options.NewsstandProxyArgs, _options.NewsstandProxyHttpPort);
                if (proxy == null || proxy.HasExited)
                {
                    throw new InvalidProgramException("The portal proxy process could not be started");
                }
                _log.Info("Portal proxy server successfully started.");
                _proxies.Add(proxy);
            }

            if (!_options.WebconsoleProxyOff)
            {
                var proxy = StartProxy(_options.WebconsoleProxyPath, _options.WebconsoleProxyArgs, _options.WebconsoleProxyHttpPort);
                if (proxy == null || proxy.HasExited)
                {
                    throw new InvalidProgramException("The web console proxy process could not be started");
                }
                _log.Info("Web console proxy server successfully started.");
                _proxies.Add(proxy);
            }

            // Failures from here on reach the catch, which cleans up the proxies.
            try
            {
                // Apply license
                var pdfLicense = new Aspose.Pdf.License();
                // The same license file name is applied to each of the five Aspose components.
                pdfLicense.SetLicense("Aspose.Total.lic");
                var wordsLicense = new Aspose.Words.License();
                wordsLicense.SetLicense("Aspose.Total.lic");
                var cellsLicense = new Aspose.Cells.License();
                cellsLicense.SetLicense("Aspose.Total.lic");
                var slidesLicense = new Aspose.Slides.License();
                slidesLicense.SetLicense("Aspose.Total.lic");
                var imagingLicense = new Aspose.Imaging.License();
                imagingLicense.SetLicense("Aspose.Total.lic");

                var builder = new ContainerBuilder();
                // Registers the one parsed Options as a singleton under its own type and two
                // option interfaces, so all three resolve to the same instance.
                builder.
                    RegisterInstance(_options).
                    AsSelf().
                    As<Common.Configuration.Options>().
                    As<Common.Messaging.RabbitMQClient.IRabbitOptions>().

                    SingleInstance();

                // Passes a factory delegate that builds the NHibernate session factory from the Pg
                // connection options; it runs when SessionManager calls it, not on this line.
                var repoModule = new RepoServiceModule(false) { SessionManager = new SessionManager(() => NHibernateUtils.CreateNHibernateSessionFactory(_options.PgHost, _options.PgPort, _options.PgUsername, _options.PgPassword, _options.PgDatabase)) };
                builder.RegisterModule(repoModule);
                builder.RegisterModule(new LogInjectionModule());
                builder.RegisterModule(new WebEngineServiceModule { Options = _options });
                #region dependency injection
                // Registrations must all happen before Build; the container is fixed afterwards.
                var container = builder.Build();

                // One resolver, and so one container, serves both servers.
                var resolver = new AutofacWebApiDependencyResolver(container);

                //configuring viewmodel automapper
                container.Resolve<ViewModelAutoMapperConfiguration>().Configure(container.Resolve<IMapperConfigurationExpression>(), container.Resolve<IDateTimeZoneResolver>());

                // Opened first; Wait returns false once TimeoutMsec elapses, and the
                // TimeoutException is then caught below, which kills the proxies.
                var windowsServer = CreateWindowsAuthenticationServer(resolver, _options, out var windowsAbsoluteUri);
                if (!windowsServer.OpenAsync().Wait(_options.TimeoutMsec))
                {
                    throw new TimeoutException("The Windows authentication server timed out.");
                }

                _log.InfoFormat("Windows authentication server listening on {0}", windowsAbsoluteUri);

                // The main server is kept in _server so Stop can close it.
                _server = CreateServer(resolver, _options, out var absoluteUri);

                // Uses the same bounded wait as the Windows server.
                if (!_server.OpenAsync().Wait(_options.TimeoutMsec))
                {
                    throw new TimeoutException("The engine server timed out.");
                }

                _log.InfoFormat("Engine server listening on {0}", absoluteUri);
                #endregion
            }
            catch
            {
                // Kills the proxies without waiting for them to exit, then rethrows the original
                // exception unchanged.
                foreach (var proxy in _proxies)
                {
                    if (proxy != null && !proxy.HasExited)
                    {
                        proxy.Kill();
                    }
                }
                throw;
            }
        }

        /// <summary>
        /// Waits for each killed proxy for up to TimeoutMsec. The Windows server's close result is
        /// ignored, and only a close timeout on the main server throws.
        /// </summary>
        public void Stop()
        {
            foreach (var proxy in _proxies)
            {
                if (proxy != null && !proxy.HasExited)
                {
                    proxy.Kill();
                    // The return value is not checked, so a proxy still running after the timeout
                    // does not stop the shutdown.
                    proxy.WaitForExit(_options.TimeoutMsec);
                }
            }

            // windows authentication should be closed first
            _winAuthenticationServer?.CloseAsync().Wait(_options.TimeoutMsec);

            // Covers a Start that failed or never ran before the main server was created.
            if (_server == null)
                return;
            // Example: TimeoutMsec 30000 reports "30 second(s)"; integer division turns 1500 into
            // "1 second(s)".
            if (!_server.CloseAsync().Wait(_options.TimeoutMsec))
            {
                throw new TimeoutException(string.Format("The engine stop request timed out after {0} second(s).", _options.TimeoutMsec / 1000));
            }
        }

        private HttpSelfHostServer CreateServer(AutofacWebApiDependencyResolver resolver, Options opts, out string absoluteUri)
        {
            var baseAddress = new UriBuilder(Uri.UriSchemeHttp, opts.Host, opts.Port);
            absoluteUri = baseAddress.Uri.AbsoluteUri;
            var config = new HttpSelfHostConfiguration(absoluteUri);

            // Swaps in the project's exception handler and body model validator for the Web API
            // defaults.
            config.Services.Replace(typeof(System.Web.Http.ExceptionHandling.IExceptionHandler), new GenericTextExceptionHandler());
            config.Services.Replace(typeof(System.Web.Http.Validation.IBodyModelValidator), new CustomBodyModelValidator());
            // sets up the rest api documentation
            config.EnableSwagger(c =>
            {
                c.SingleApiVersion("v1", "Garvovex JaldaRex API");
                c.DocumentFilter<SwaggerFilter>();
                c.OperationFilter<SwaggerFilter>();
                c.SchemaFilter<SwaggerFilter>();
                c.SchemaId(SwaggerFilter.SchemaIdStrategy);
                c.Schemes(new[] { "https" });
                // The false argument keeps enum names in their declared casing instead of
                // camel-casing them.
                c.DescribeAllEnumsAsStrings(false);
                c.PrettyPrint();
                // Documents Instant as a date-time string, which matches the InstantConverter in
                // the JSON settings.
                c.MapType<NodaTime.Instant>(() => new Swashbuckle.Swagger.Schema { type = "string", format = "date-time" });
            }).EnableSwaggerUi();

            // Routes of the main server come only from attributes on the controllers; no
            // convention route is mapped here.
            config.MapHttpAttributeRoutes();
            var opt = new HttpMethodConstraint(HttpMethod.Options);
            // Every path is matched, but only for OPTIONS requests through the method constraint.
            // Those requests never reach a controller, while message handlers, which run before
            // routing, still see them.
            config.Routes.IgnoreRoute("OPTIONS", "{*pathInfo}", new { contraint = opt });


            //pipeline
            config.MessageHandlers.Add(new NpCorsHandler(resolver.Container.Resolve<ISessionManager>()));
            // Handlers run in the order they were added, so CORS handling comes before
            // authentication on every request. The services are resolved once here and held for
            // the server's lifetime.
            config.MessageHandlers.Add(new AuthenticationHandler(
                resolver.Container.Resolve<IAuthenticationService>(),
                resolver.Container.Resolve<IUserService>(),
                resolver.Container.Resolve<ISessionManager>()
            ));

            // Kept in a field for GetLicenseService and shared with the license filter.
            _licenseService = resolver.Container.Resolve<ILicenseService>();

            // Filters are applied by looking at the controller and action being targeted.
            // A filter can be exception, authentication, authorization or action filter.
            config.Filters.Add(new LicenseHandler(_licenseService)); // all requests to the api must have a valid license

            // Replaces the default JSON formatter at the same index, so it keeps its place in
            // content negotiation. A JSONP formatter wrapping it is then added at the end.
            var jsonFormatter = new JsonMediaTypeFormatter { SerializerSettings = _jsonSerializerSettings };
            var index = config.Formatters.IndexOf(config.Formatters.JsonFormatter);
            config.Formatters[index] = jsonFormatter;
            var jsonpFormatter = new JsonpMediaTypeFormatter(jsonFormatter);
            config.Formatters.Add(jsonpFormatter);

            //sets up autofac so that the api controllers will receive objects via constructor injection
            config.DependencyResolver = resolver;
            // Limits the size of a request the self-host will accept.
            config.MaxReceivedMessageSize = opts.MaxRequestLength;

            return new HttpSelfHostServer(config);
        }

        /// <summary>
        /// Builds the NTLM login server on its own port. It has two fixed routes, CORS handling and
        /// the shared JSON setup, and no Swagger, attribute routes, authentication handler or
        /// license filter.
        /// </summary>
        private HttpSelfHostServer CreateWindowsAuthenticationServer(AutofacWebApiDependencyResolver resolver, Options opts, out string absoluteUri)
        {
            var baseAddress = new UriBuilder(Uri.UriSchemeHttp, opts.Host, opts.WindowsAuthenticationPort);
            absoluteUri = baseAddress.Uri.AbsoluteUri;
            var config = new NtlmSelfHostConfiguration(absoluteUri);

            // Both paths map to the windowslogin action, and neither template has parameters.
            config.Routes.MapHttpRoute("Root", "login/windows", new { action = "windowslogin" });
            config.Routes.MapHttpRoute("ApiRoot", "api/v1/login/ntlm", new { action = "windowslogin" });

            config.MessageHandlers.Add(new NpCorsHandler(resolver.Container.Resolve<ISessionManager>()));

            var jsonFormatter = new JsonMediaTypeFormatter { SerializerSettings = _jsonSerializerSettings };
            var index = config.Formatters.IndexOf(config.Formatters.JsonFormatter);
            config.Formatters[index] = jsonFormatter;
            var jsonpFormatter = new JsonpMediaTypeFormatter(jsonFormatter);
            config.Formatters.Add(jsonpFormatter);

            // Only the validator is replaced here; the default exception handler stays.
            config.Services.Replace(typeof(System.Web.Http.Validation.IBodyModelValidator), new CustomBodyModelValidator());

            config.DependencyResolver = resolver;

            _winAuthenticationServer = new HttpSelfHostServer(config);
            return _winAuthenticationServer;
        }

        /// <summary>
        /// Returns null when the executable is missing; otherwise returns a started process whose
        /// output streams into the log.
        /// </summary>
        private Process StartProxy(string proxyPath, string proxyArgs, int proxyPort)
        {
            // Strips all leading and trailing double quotes; null becomes empty.
            proxyArgs = proxyArgs == null ? string.Empty : proxyArgs.Trim('"');

            var f = new FileInfo(proxyPath);
            if (!f.Exists)
            {
                _log.ErrorFormat("The proxy executable could not be found at {0}", proxyPath);
                return null;
            }

            // Matches the digits after "-port", with an optional "=" and spaces. Example with
            // proxyPort 8081: "-port=3000 -v" becomes "-port=8081 -v", and "-port 3000" becomes
            // "-port 8081". Arguments without a port get " -port 8081" appended.
            var portRegEx = new Regex(@"(?<=-port=?\s*)\d+");
            if (portRegEx.IsMatch(proxyArgs))
            {
                proxyArgs = portRegEx.Replace(proxyArgs, proxyPort.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                proxyArgs += " -port " + proxyPort;
            }

            // UseShellExecute must be false for output redirection and for the environment
            // variables set below.
            var startInfo = new ProcessStartInfo(proxyPath, proxyArgs.Trim('"'))
            {
                WorkingDirectory = f.DirectoryName ?? ".",
                UseShellExecute = false
            };
            // Sets GOPATH to the executable's folder, for the child process only.
            startInfo.EnvironmentVariables["GOPATH"] = f.DirectoryName;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            startInfo.StandardErrorEncoding = Encoding.UTF8;
            startInfo.StandardOutputEncoding = Encoding.UTF8;

            var process = new Process
            {
                EnableRaisingEvents = true,
                StartInfo = startInfo
            };

            // Error output is logged at error level and standard output at debug level. Empty
            // lines and the null sent at end of stream are skipped.
            process.ErrorDataReceived += (sender, e) =>
            {
                if (!string.IsNullOrEmpty(e.Data))
                {
                    _log.ErrorFormat("proxy: {0}", e.Data);
                }
            };
            process.OutputDataReceived += (sender, e) =>
            {
                if (!string.IsNullOrEmpty(e.Data))
                {
                    _log.DebugFormat("proxy: {0}", e.Data);
                }
            };

            // The asynchronous reads can begin only after Start; without them the handlers never
            // fire, and a full redirected pipe can block the child.
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        /// <summary>
        /// Returns null until CreateServer has run during Start.
        /// </summary>
        public ILicenseService GetLicenseService()
        {
            return _licenseService;
        }
    }
}
