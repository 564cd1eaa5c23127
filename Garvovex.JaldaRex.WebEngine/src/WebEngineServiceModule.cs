/*
 * Sets up the web engine's Autofac registrations: the request principal, the module's Options, the
 * API controllers, a RabbitMQ bus built with EasyNetQ, AutoMapper, the generic paged and CRUD
 * controllers, file helpers and the time zone resolver. Options must be set before Load runs,
 * because Load reads it at once to build the Rabbit connection string. Shared infrastructure is
 * registered as a single instance, while controllers are created anew for each dependency.
 */
namespace Garvovex.JaldaRex.WebEngine
{
    using System.IdentityModel.Tokens;
    using System.Reflection;
    using System.Security.Claims;
    using System.Security.Principal;
    using System.Web;
    using Autofac;
    using Autofac.Integration.WebApi;
    using Controllers;
    using Controllers.API;
    using static Controllers.MonitorController;
    using static Controllers.UsersController;
    using DotNetOpenAuth.Messaging.Bindings;
    using EasyNetQ;
    using EasyNetQ.Consumer;
    using Newtonsoft.Json.Serialization;
    using Garvovex.JaldaRex.Common;
    using Garvovex.JaldaRex.Common.EasyNetQ;
    using Garvovex.JaldaRex.Common.Messages;
    using Garvovex.JaldaRex.Common.Utils;
    using Garvovex.JaldaRex.Repo.Service;
    using Garvovex.JaldaRex.Repo.Utils;
    using Garvovex.JaldaRex.WebEngine.Utils;
    using Garvovex.Reporting.Engine.Messages;
    using Repo.Model;
    using AutoMapper;
    using Newtonsoft.Json;

    public class WebEngineServiceModule : Autofac.Module
    {
        public ISessionManager SessionManager { get; set; }
        /// <summary>
        /// Registered as an instance and also read inside Load, so a null Options makes Load fail.
        /// </summary>
        public Options Options { get; set; }

        protected override void Load(ContainerBuilder builder)
        {
            // The lambda runs at resolve time, once per API request, so it yields the principal of
            // the request being served.
            builder.Register(c => HttpContext.Current.User).As<IPrincipal>().InstancePerApiRequest();

            // ExternallyOwned stops the container from disposing Options when it is disposed.
            builder.RegisterInstance(Options).ExternallyOwned();

            // Registers every API controller type in the assembly that contains AppsController.
            builder.RegisterApiControllers(Assembly.GetAssembly(typeof(AppsController)));

            builder.RegisterType<SchedulerClient>().As<ISchedulerClient>();

            // connection should timeout after 10 seconds.
            const ushort connectionTimeoutSeconds = 10;
            // Built once during Load, so changing Options afterwards does not change the bus
            // connection; prefetchcount=1 limits each consumer to one unacknowledged message at a
            // time.
            var rabbitConnString = $"host={Options.RabbitHost};virtualHost={Options.RabbitVirtualHost};username={Options.RabbitUsername};password={Options.RabbitPassword};prefetchcount=1;timeout={connectionTimeoutSeconds}";
            // The bus is created on first resolve and then shared as a single instance.
            builder.Register(c => RabbitHutch.CreateBus(rabbitConnString, serviceRegister =>
            {
                // Replaces EasyNetQ's default naming conventions, serializer, dispatcher factory
                // and internal consumer factory; the consumer factory gets its own
                // ConnectionConfiguration built from the same Options values and timeout.
                serviceRegister.Register<IConventions>(provider => new CustomEasyNetQNamingConventions(provider.Resolve<ITypeNameSerializer>()))
                    .Register<ISerializer>(
                        provider => new EasyNetqTreeJsonSerializer(provider.Resolve<ITypeNameSerializer>()))
                    .Register<IConsumerDispatcherFactory>(
                        provider => new CustomConsumerDispatcherFactory(provider.Resolve<IEasyNetQLogger>()))
                    .Register<IInternalConsumerFactory>(provider
                        => new CustomInternalConsumerFactory(provider.Resolve<IHandlerRunner>(), provider.Resolve<IEasyNetQLogger>(), provider.Resolve<IConventions>(), new ConnectionConfiguration
                        {
                            Hosts = new[]
                            {
                                new HostConfiguration
                                {
                                    Host = Options.RabbitHost,
                                    Port = 15672
                                }
                            },
                            VirtualHost = Options.RabbitVirtualHost,
                            Port = 15672,
                            UserName = Options.RabbitUsername,
                            Password = Options.RabbitPassword,
                            Timeout = connectionTimeoutSeconds
                        },
                             provider.Resolve<IConsumerDispatcherFactory>(), provider.Resolve<IEventBus>()));
            }))
                .As<IBus>()
                .SingleInstance();
            // Returns the Advanced view of the single IBus, so every IAdvancedBus shares that
            // bus's connection.
            builder.Register(c => c.Resolve<IBus>().Advanced).As<IAdvancedBus>();
            builder.RegisterType<SchedulerRabbitTopology>().As<ISchedulerRabbitTopology>()
                .SingleInstance();

            // A single in-memory store, so keys and nonces are shared by all requests in this
            // process and are lost on restart.
            builder.Register(c => new MemoryCryptoKeyAndNonceStore()).As<ICryptoKeyAndNonceStore>().SingleInstance();

            // The configuration expression is a single instance, registered as itself and its
            // interfaces, so maps added to it reach the mapper.
            builder.Register(ctx => new AutoMapper.Configuration.MapperConfigurationExpression()).AsSelf().AsImplementedInterfaces().SingleInstance();
            // MapperConfiguration is built from the expression when IMapper is first resolved, so
            // maps must be added before that.
            builder.Register(ctx => new Mapper(new MapperConfiguration(ctx.Resolve<AutoMapper.Configuration.MapperConfigurationExpression>()))).As<IMapper>().SingleInstance();

            builder.RegisterType<ViewModelAutoMapperConfiguration>().SingleInstance();

            // Open generics, so each resolution closes the controller over the requested type
            // arguments and returns a new instance.
            builder.RegisterGeneric(typeof(CrudPagedController<,>)).AsSelf().InstancePerDependency();
            builder.RegisterGeneric(typeof(PagedController<,>)).AsSelf().InstancePerDependency();
            builder.RegisterGeneric(typeof(OnDemandPagedController<,>)).AsSelf().InstancePerDependency();
            builder.RegisterGeneric(typeof(SubsetController<,>)).AsSelf().InstancePerDependency();
            builder.RegisterType<NpApiController.NpApiReportController>().AsSelf().InstancePerDependency();

            builder.RegisterGeneric(typeof(ApiCrudPagedController<,>)).AsSelf().InstancePerDependency();
            builder.RegisterGeneric(typeof(ApiPagedController<,>)).AsSelf().InstancePerDependency();
            builder.RegisterType<UserPagedController>().InstancePerDependency();
            builder.RegisterType<HttpHelper>().AsSelf().SingleInstance();
            builder.RegisterType<ReportPreviewGenerator>().AsSelf();
            // Options.RootFolderPath is read when the file service is first resolved, not during
            // Load.
            builder.Register(f => new DiskFileService(f.Resolve<ISessionManager>(), f.Resolve<QueryUtils>(), Options.RootFolderPath)).As<IFileService>().SingleInstance();
            builder.RegisterType<FileNameResolver>().AsSelf().SingleInstance();
            builder.RegisterType<FileStreamLocker>().AsSelf().SingleInstance();
            // A single instance, but it asks the authentication service for the current user on
            // every call.
            builder.RegisterType<DateTimeZoneResolver>().As<IDateTimeZoneResolver>().SingleInstance();
            builder.RegisterType<TemplateEditArgs>().SingleInstance();
            builder.RegisterType<MonitorPagedController>().InstancePerDependency();

            // Exposed both as ICrudChildController and as the concrete type.
            builder.RegisterGeneric(typeof(CrudChildController<,,,>))
                .As(typeof(ICrudChildController<,,,>)).AsSelf().InstancePerDependency();

            builder.RegisterGeneric(typeof(ApiCrudChildController<,,,>)).AsSelf().InstancePerDependency();
            builder.RegisterType<ApiOnDemandController>().AsSelf().InstancePerDependency();
            builder.RegisterType<ApiHttpHelper>().AsSelf().SingleInstance();
        }
    }
}
