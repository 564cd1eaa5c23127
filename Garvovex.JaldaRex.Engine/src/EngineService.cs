/*
 * Boots and tears down the engine process inside an Autofac container. Start(string[]) merges app
 * settings into the command line, parses the result into Options and passes them to
 * Start(Options). Start(Options) registers the options, an EasyNetQ RabbitMQ bus, the navigator
 * and reporting modules and the engine's consumers, dispatchers and services, then builds the
 * container and loads plugins. Stop uses only the container field: it stops RenderingManager
 * networking and disposes the container, so it depends on Start having built the container first.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Http.Formatting;
using System.Reflection;
using System.Web.Http;
using System.Web.Http.SelfHost;
using Autofac;
using Autofac.Integration.WebApi;
using AutoMapper;
using AutoMapper.Mappers;
using EasyNetQ;
using EasyNetQ.Consumer;
using Engine.Navigator.SelneTro.SDK.Rendering;
using Engine.Reporting;
using Newtonsoft.Json.Serialization;
using Garvovex.JaldaRex.Common;
using Garvovex.JaldaRex.Common.EasyNetQ;
using Garvovex.JaldaRex.Common.Messages;
using Garvovex.JaldaRex.Common.Messaging.RabbitMQClient;
using Garvovex.JaldaRex.Common.Queues;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Engine.Composition;
using Garvovex.JaldaRex.Engine.Consumer;
using Garvovex.JaldaRex.Engine.Diagnostics;
using Garvovex.JaldaRex.Engine.Messaging;
using Garvovex.Printing;
using Module = Engine.Navigator.Module;

namespace Garvovex.JaldaRex.Engine
{
    public class EngineService
    {
        /// <summary>
        /// App settings captured when the service is constructed; each key becomes a candidate
        /// command-line option in Start(string[]).
        /// </summary>
        private readonly NameValueCollection _configValues = ConfigurationManager.AppSettings;
        private readonly NPLog _log = NPLogManager.GetLogger(typeof(EngineService));
        private readonly NameValueCollection _config;
        private Options _options;
        /// <summary>
        /// Assigned only when Start(Options) builds the container; it stays null if Start never ran
        /// or the build threw.
        /// </summary>
        private IContainer container;

        public void Stop()
        {
            // Networking is stopped explicitly before Dispose. Any failure here, including a null
            // container when Start never built one, is logged as a warning and swallowed, so Stop
            // does not propagate it and still logs the stopped message.
            try
            {
                container.Resolve<RenderingManager>().StopNetworking();
                container.Dispose();
            }
            catch (Exception e)
            {
                _log.WarnFormat("Exception disposing EngineService: {0}", e.Message);
            }

            _log.InfoFormat("Engine service stopped");
        }

        /// <summary>
        /// Builds the effective argument list. Explicit args come first, and each app-setting key
        /// is appended as --key value only when no argument already mentions it, so the command
        /// line wins. Example: args ['--port','9000'] with settings port=9091 and debug=true give
        /// ['--port','9000','--debug','true'].
        /// </summary>
        public void Start(string[] args)
        {
            _log.Info("Starting up Engine service");
            var arguments = args.ToList();
            foreach (string key in _configValues)
            {
                // The match is a substring test over each whole argument, value arguments
                // included, so a key counts as present if any argument's text contains it.
                if (!args.Any(s => s.Contains(key)))
                {
                    arguments.Add("--"+ key);
                    arguments.Add(string.Format("{0}", _configValues.Get(key)));
                }
            }

            // The app settings also carry the navigator plug-ins' own settings (webrenderer-*), which
            // are no engine options.
            var parsed = new CommandLine.Parser(s => { s.IgnoreUnknownArguments = true; s.HelpWriter = Console.Error; }).ParseArguments<Options>(arguments.ToArray());
            // On a parse failure the fallback is a plain new Options. It carries only the field
            // initializers (a 20000 ms timeout and one resolver per processor), not the attribute
            // Default values such as port 9091.
            _options = (parsed as CommandLine.Parsed<Options>)?.Value ?? new Options();
            // The failure is only logged; startup continues with whatever options were obtained.
            if (parsed.Tag != CommandLine.ParserResultType.Parsed)
            {
                _log.Error("Some arguments could not be parsed.");
                _log.Info("Use --help for help with the command line arguments.");
            }

            Start(_options);
        }

        /// <summary>
        /// Can be called directly with prepared options. An exception during registration, bus
        /// creation, container build or plugin loading is logged as fatal and rethrown, and
        /// container stays unset if Build itself did not complete.
        /// </summary>
        public void Start(Options options)
        {
            _options = options;
            // Adds TLS 1.2 and 1.1 to the protocols already enabled for the whole process instead
            // of replacing them.
            ServicePointManager.SecurityProtocol = ServicePointManager.SecurityProtocol | SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11;
            try
            {
                _log.Debug("Start container building");

                var builder = new ContainerBuilder();

                builder.RegisterModule<CommonModule>();
                builder.RegisterModule<Module>();
                // The one options instance is shared under its own type, the common Options base
                // and IRabbitOptions, so every consumer sees the same parsed values.
                builder.RegisterInstance(_options).AsSelf().As<Common.Configuration.Options>().As<IRabbitOptions>().SingleInstance();
                // An empty AutoMapper configuration, so the resolved IMapper gets no maps defined
                // here.
                builder.Register(ctx => new MapperConfiguration(cfg => { })).AsImplementedInterfaces().SingleInstance();
                // Registered without SingleInstance, so each resolution gets a new Mapper over the
                // shared configuration.
                builder.RegisterType<Mapper>().As<IMapper>();

                // The ten-second timeout is used both in the bus connection string and in the
                // internal consumer factory's connection configuration.
                ushort connectionTimeoutSeconds = 10;
                // prefetchcount=1 lets each consumer hold at most one unacknowledged message at a
                // time.
                var connectionString = string.Format("host={0};virtualHost={1};username={2};password={3};prefetchcount=1;timeout={4}",
                    options.RabbitHost, options.RabbitVirtualHost, options.RabbitUsername, options.RabbitPassword, connectionTimeoutSeconds);
                // The bus is created here, before the container exists, with several EasyNetQ
                // services replaced: naming conventions, the serializer, the consumer dispatcher
                // factory, and an internal consumer factory given its own connection configuration
                // built from the same options.
                var bus = RabbitHutch.CreateBus(connectionString, serviceRegister => serviceRegister
                    .Register<IConventions>(provider => new CustomEasyNetQNamingConventions(provider.Resolve<ITypeNameSerializer>()))
                    .Register<ISerializer>(provider => new EasyNetqTreeJsonSerializer(provider.Resolve<ITypeNameSerializer>()))
                    .Register<IConsumerDispatcherFactory>(provider => new CustomConsumerDispatcherFactory(provider.Resolve<IEasyNetQLogger>()))
                    .Register<IInternalConsumerFactory>(provider => new CustomInternalConsumerFactory(
                        provider.Resolve<IHandlerRunner>(),
                        provider.Resolve<IEasyNetQLogger>(),
                        provider.Resolve<IConventions>(),
                        new ConnectionConfiguration
                        {
                            Hosts = new List<HostConfiguration>
                            {
                                new HostConfiguration {Host = _options.RabbitHost, Port = 15672}
                            },
                            VirtualHost = _options.RabbitVirtualHost,
                            Port = 15672,
                            UserName = _options.RabbitUsername,
                            Password = _options.RabbitPassword,
                            Timeout = connectionTimeoutSeconds
                        },
                        provider.Resolve<IConsumerDispatcherFactory>(),
                        provider.Resolve<IEventBus>())));

                // Both registrations hand out the one bus created above, so this log line marks
                // the first resolution of IBus, not the creation of the bus.
                builder.Register(c =>
                {
                    _log.DebugFormat("Connecting to RabbitMQ (host={0};virtualHost={1})", options.RabbitHost, options.RabbitVirtualHost);

                    return bus;
                }).As<IBus>().SingleInstance();

                // Exposes the advanced API of that same bus instance as a singleton.
                builder.Register(c =>
                {
                    _log.DebugFormat("Binding rabbit advanced bus");

                    return bus.Advanced;
                }).As<IAdvancedBus>().SingleInstance();
                builder.RegisterType<ContentResolutionRabbitTopology>().As<IContentResolutionRabbitTopology>().SingleInstance();
                builder.RegisterType<ContentResolverFactory>().As<IContentResolverFactory>().SingleInstance();
                builder.RegisterType<EngineResponseDispatcher>().As<IEngineResponseDispatcher>().SingleInstance();

                // register Navigator modules
                builder.RegisterModule(new global::Engine.Navigator.IxroRa.Module());
                builder.RegisterModule(new global::Engine.Navigator.SelneTro.Module());

                builder.RegisterType<EngineConsumer>().As<IEngineConsumer>().SingleInstance();
                
                builder.RegisterType<ConnectionResolversFactory>().As<IConnectionResolversFactory>().SingleInstance();
                builder.RegisterType<RequestBufferFactory>().As<IRequestBufferFactory>().SingleInstance();
                
                // register rabbit MQ topology Classes
                builder.RegisterType<ContentProductionRabbitTopology>().AsImplementedInterfaces().SingleInstance();

                // Adding Content composition service
                builder.RegisterType<EngineCompositionService>().As<ICompositionService>().SingleInstance();

                // register reporting engine data components, models
                builder.RegisterAssemblyModules(typeof(global::Engine.Reporting.Module).Assembly);

                // AutoActivate makes Autofac construct this singleton while the container is
                // built, without anyone resolving it; the same holds for Engine below.
                builder.RegisterType<EngineMessagingService>().As<IEngineMessagingService>().SingleInstance().AutoActivate();
                // With no lifetime modifier, each resolution of IEngineMessagingServer yields a
                // new EngineDiagnoserService.
                builder.RegisterType<EngineDiagnoserService>().As<IEngineMessagingServer>();
                builder.RegisterType<ConnectionStringDiagnoserQueue>().AsSelf().SingleInstance();
                // Engine is exposed as IEngine, IHasEngineConfiguration and every interface it
                // implements, all backed by one auto-activated instance.
                builder.RegisterType<Engine>().As<Common.Engine.IEngine, IHasEngineConfiguration>().AsImplementedInterfaces().SingleInstance().AutoActivate();
                builder.RegisterType<PluginsManager>().AsSelf().SingleInstance();
                // Web API controllers are discovered in the assembly that contains
                // EngineController.
                builder.RegisterApiControllers(Assembly.GetAssembly(typeof(Controllers.EngineController)));

                // Build runs the auto-activations above, so exceptions from those constructors
                // surface here and reach the catch below.
                container = builder.Build();

                // Load Plugin commands
                var pluginsManager = container.Resolve<PluginsManager>();
                // Plugins are loaded only after the container exists, through the
                // container-resolved PluginsManager singleton.
                pluginsManager.LoadPlugins();

                _log.Debug("Container built");
            }
            catch (Exception e)
            {
                _log.Fatal("Unable to start the Slave Engine Service", e);
                // Rethrown so the caller sees the failure; EngineWindowsService reacts to the
                // faulted start task by exiting the process.
                throw;
            }

            _log.Info("Slave Engine Service started successfully");
        }

        private HttpSelfHostServer CreateServer(AutofacWebApiDependencyResolver resolver, Options opts, out string absoluteUri)
        {
            var uriBuilder = new UriBuilder(Uri.UriSchemeHttp, opts.Host, opts.Port);
            absoluteUri = uriBuilder.Uri.AbsoluteUri;
            var selfHostConfiguration = new HttpSelfHostConfiguration(absoluteUri);
            selfHostConfiguration.MapHttpAttributeRoutes();

            // Setup the JSON formatter for properties as per the standard REST convention in Javascript (camelCase)
            var standardJsonFormatterIndex = selfHostConfiguration.Formatters.IndexOf(selfHostConfiguration.Formatters.JsonFormatter);
            selfHostConfiguration.Formatters[standardJsonFormatterIndex] = new JsonMediaTypeFormatter
            {
                SerializerSettings =
                {
                    ContractResolver = new CamelCasePropertyNamesContractResolver()
                }
            };

            // Inject Autofac resolver into the WEB API pipeline
            selfHostConfiguration.DependencyResolver = resolver;

            return new HttpSelfHostServer(selfHostConfiguration);
        }
    }
}
