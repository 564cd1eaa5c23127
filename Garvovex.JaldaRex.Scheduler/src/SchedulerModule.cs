/*
 * Autofac module that wires the scheduler service. It registers the options and the EasyNetQ bus
 * with custom conventions, serializer and consumer factories, plus a RabbitMQ.Client connection
 * factory. It also registers the Quartz scheduler and trigger service and the content, topology,
 * filing and background services. Most registrations are singletons, and several also register as
 * IStartable so Autofac starts them once the container is built. The Quartz scheduler and
 * QuartzTriggerService auto-activate, so building the container starts Quartz and loads every
 * enabled trigger from the repository.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using Autofac;
using Quartz;
using Quartz.Impl;
using Quartz.Spi;
using Garvovex.JaldaRex.Repo;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.Repo.Utils;
using Garvovex.JaldaRex.Common;
using Garvovex.JaldaRex.Common.Configuration;
using Garvovex.JaldaRex.Common.Engine;
using Garvovex.JaldaRex.Common.EasyNetQ;
using Garvovex.JaldaRex.Common.Messages;
using Garvovex.JaldaRex.Common.Messaging.RabbitMQClient;
using Garvovex.JaldaRex.Common.Scheduler;
using Garvovex.JaldaRex.Scheduler;
using Garvovex.JaldaRex.Scheduler.Service;
using Garvovex.Printing;
using EasyNetQ;
using EasyNetQ.Consumer;
using EasyNetQ.FluentConfiguration;
using RabbitMQ.Client;

namespace Garvovex.JaldaRex.Scheduler
{
	/// <summary>
	/// Configure the container
	/// </summary>
	class SchedulerModule : Module
	{
		private readonly Options _options;

		public SchedulerModule(Options options)
		{
			_options = options;
		}

		protected override void Load(ContainerBuilder builder)
		{
			#region Generic

			// One options object serves three service types. ExternallyOwned keeps the container
			// from disposing the instance it was handed.
			builder.RegisterInstance(_options)
				.AsSelf()
				.As<Common.Configuration.Options>()
				.As<IRabbitOptions>()
				.ExternallyOwned();
			#endregion

			#region MQ

			// Set to 10 seconds, and used both in the bus connection string and in the consumer
			// connection configuration below.
			ushort connectionTimeoutSeconds = 10; // Communication timeout in seconds, administration api comunication, default (15 seconds)

			// With prefetchcount=1, each consumer holds at most one unacknowledged message at a
			// time.
			string rabbitConnString = $"host={_options.RabbitHost};virtualHost={_options.RabbitVirtualHost};username={_options.RabbitUsername};password={_options.RabbitPassword};prefetchcount=1;timeout={connectionTimeoutSeconds}";
			// The bus is a singleton. The callback replaces EasyNetQ's naming conventions,
			// serializer, dispatcher factory and internal consumer factory with the project's own
			// implementations.
			builder.Register(c => RabbitHutch.CreateBus(rabbitConnString, serviceRegister =>
			{
				

				serviceRegister
					.Register<IConventions>(
						provider => new CustomEasyNetQNamingConventions(provider.Resolve<ITypeNameSerializer>()));

				serviceRegister.Register<ISerializer>(provider =>
					new EasyNetqTreeJsonSerializer(provider.Resolve<ITypeNameSerializer>()));

				serviceRegister.Register<IConsumerDispatcherFactory>(
					provider => new CustomConsumerDispatcherFactory(provider.Resolve<IEasyNetQLogger>()));

				// The internal consumer factory gets its own ConnectionConfiguration, built from
				// the same options rather than parsed from the bus connection string.
				serviceRegister.Register<IInternalConsumerFactory>(
					provider => new CustomInternalConsumerFactory(
						provider.Resolve<IHandlerRunner>(),
						provider.Resolve<IEasyNetQLogger>(),
						provider.Resolve<IConventions>(),
						new ConnectionConfiguration
						{
							Hosts =
								new List<HostConfiguration>
								{
									new HostConfiguration
									{
										Host = _options.RabbitHost,
										Port = 15672
									}
								},
							VirtualHost = _options.RabbitVirtualHost,
							Port = 15672,
							UserName = _options.RabbitUsername,
							Password = _options.RabbitPassword,
							Timeout = connectionTimeoutSeconds
						},
						provider.Resolve<IConsumerDispatcherFactory>(),
						provider.Resolve<IEventBus>()));
			})).As<IBus>().SingleInstance();

			// Has no singleton lifetime itself, but every resolve returns the Advanced property of
			// the one shared bus.
			builder.Register(c => c.Resolve<IBus>().Advanced).As<IAdvancedBus>();

			// expose RabbitMQ connection factory
			var cf = new ConnectionFactory()
			{
				HostName = _options.RabbitHost,
				VirtualHost = _options.RabbitVirtualHost,
				UserName = _options.RabbitUsername,
				Password = _options.RabbitPassword
			};
			// Gives RabbitMQ.Client users the same host, virtual host and credentials as the bus.
			builder.RegisterInstance(cf).As<ConnectionFactory>().SingleInstance();

			// register some utilities
			builder.RegisterType<RabbitManagementUtils>().SingleInstance();

			// Engine
			var schedulerEngineId = Guid.Empty;
			// The scheduler's engine bus is built on the shared bus with Guid.Empty as its engine
			// id.
			builder.Register(c => new RabbitEngineBus(c.Resolve<IBus>(), schedulerEngineId)).As<IEngineBus>().SingleInstance();
			builder.RegisterType<DefaultEngineTaskFactory>().As<IEngineTaskFactory>().SingleInstance();

			builder.RegisterType<TaskExecutionRunner>().As<ITaskExecutionRunner>().SingleInstance();

			// No lifetime is given, so each resolve creates a new queue with the configured
			// default task priority.
			builder.Register(c => new DefaultMasterQueue(_options.DefaultTaskPriority)).As<IMasterQueue>();

			// SchedulerCore
			builder.RegisterType<SchedulerCore>()
				.As<ISchedulerCore>()
				.SingleInstance()
				.OnActivated(e => e.Instance.QuartzService = e.Context.Resolve<IQuartzTriggerService>())
				.As<IStartable>();

			// Scheduler client
			builder.RegisterType<LoopbackSchedulerClient>().As<ISchedulerClient>().SingleInstance();
			#endregion

			#region Jobs

			// Quartz
			builder.Register(c =>
			{
				return new AutofacJobFactory(c.Resolve<IComponentContext>());
			}).As<IJobFactory>();

			// Single shared scheduler. It is started when activated, created at container build by
			// AutoActivate, and shut down when the container releases it.
			builder.Register(c =>
			{
				var schedulerFactory = new StdSchedulerFactory();

				// get a Scheduler
				var scheduler = schedulerFactory.GetScheduler().GetAwaiter().GetResult();
				scheduler.JobFactory = c.Resolve<IJobFactory>();

				return scheduler;
			}).As<IScheduler>()
				.OnActivated(c => c.Instance.Start().GetAwaiter().GetResult())
				.OnRelease(c => c.Shutdown().GetAwaiter().GetResult())
				.AutoActivate()
				.SingleInstance();

			// The job classes are registered so the container can construct them.
			builder.RegisterType<EnqueueTaskQuartzJob>();
			builder.RegisterType<OnExecutionTimeoutJob>();

			// Quartz Trigger Service
			builder.RegisterType<QuartzTriggerService>()
				.As<IQuartzTriggerService>()
				.SingleInstance()
				.OnActivated(e => e.Instance.Initialize())
				.OnRelease(svc => svc.Shutdown())
				.AutoActivate();

			// Task Service
			builder.RegisterType<SchedulerTriggerDao>().As<ISchedulerTriggerDao>();
			// No lifetime is set here or on SchedulerTriggerDao, so each dependent gets its own
			// instance.
			builder.RegisterType<TaskService>().As<ITaskService>();

			// Report Manager, for the Report Request
			builder.RegisterType<SchedulerTreeTransformationService>()
				.As<ITreeTransformationService>()
				.SingleInstance();

			// OnDemand Request Listener
			builder.RegisterType<OnDemandRequestListener>()
				.As<IStartable>()
				.As<IDisposable>()
				.SingleInstance();

			// Content request timeouts, watched for the content request service and the report
			// transformation
			builder.RegisterType<ContentTimeoutService>()
				.As<IContentTimeoutService>()
				.SingleInstance();

			// Content request service
			builder.RegisterType<ContentRequestService>()
				.As<IContentRequestService>()
				.SingleInstance();

			// ExecutionPlanBuilder
			builder.RegisterType<ExecutionPlanBuilder>()
				.As<IExecutionPlanBuilder>()
				.SingleInstance();

			// Page Content Request Dispatcher
			builder.RegisterType<ContentRequestDispatcher>()
				.PropertiesAutowired(PropertyWiringOptions.AllowCircularDependencies)
				.As<IContentResolver>()
				.As<IStartable>()
				.SingleInstance();

			#endregion

			#region Worker

			// ContentResolution
			builder.RegisterType<ContentResolutionRabbitTopology>()
				.As<IContentResolutionRabbitTopology>()
				.SingleInstance();

			// ContentProduction
			builder.RegisterType<ContentProductionRabbitTopology>()
				.AsImplementedInterfaces()
				.SingleInstance();

			// Scheduler topology
			builder.RegisterType<SchedulerRabbitTopology>()
				.As<ISchedulerRabbitTopology>()
				.SingleInstance();

			// Load Balancer
			builder.RegisterType<LoadBalancer>()
				.As<ILoadBalancer>()
				.As<IStartable>()
				.SingleInstance();

			// Also registered without a lifetime, so each resolve creates a new monitor.
			builder.RegisterType<ConnectionStatusMonitor>()
				.As<IConnectionStatusMonitor>();

			#endregion

			#region Filing

			// Resolvable only by its concrete type.
			builder.RegisterType<FileNameResolver>()
				.AsSelf();

			// The file service is a singleton rooted at the configured root folder path, with its
			// session manager and query utilities taken from the container.
			builder.Register(f =>
				new DiskFileService(
					f.Resolve<ISessionManager>(),
					f.Resolve<QueryUtils>(),
					_options.RootFolderPath))
				.As<IFileService>()
				.SingleInstance();

			#endregion

			// Periodic Cleaner
			builder.RegisterType<PeriodicCleaner>()
				.SingleInstance()
				.As<IStoppable>()
				.As<IStartable>();

			// LOH compacter
			builder.RegisterType<LargeObjectHeapCompacter>()
				.SingleInstance()
				.As<IStartable>();
		}
	}
}
