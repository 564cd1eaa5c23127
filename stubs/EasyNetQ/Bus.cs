// Stands in for EasyNetQ 1.x/2.x: RabbitHutch, IBus / IAdvancedBus and the service container that
// RabbitHutch.CreateBus fills, over one RabbitMQ.Client 5.1.2 connection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using EasyNetQ.Consumer;
using EasyNetQ.FluentConfiguration;
using EasyNetQ.Producer;
using EasyNetQ.Topology;
using RabbitMQ.Client;

namespace EasyNetQ
{
    public interface IServiceRegister
    {
        /// <summary>Replaces the service of type TService; one instance is made, on first use.</summary>
        IServiceRegister Register<TService>(Func<IServiceResolver, TService> serviceCreator) where TService : class;
    }

    public interface IServiceResolver
    {
        TService Resolve<TService>() where TService : class;
    }

    public class ServiceContainer : IServiceRegister, IServiceResolver, IDisposable
    {
        private readonly Dictionary<Type, Func<IServiceResolver, object>> _creators = new Dictionary<Type, Func<IServiceResolver, object>>();
        private readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();
        private readonly List<object> _created = new List<object>();

        public IServiceRegister Register<TService>(Func<IServiceResolver, TService> serviceCreator) where TService : class
        {
            lock (_instances)
            {
                _creators[typeof(TService)] = r => serviceCreator(r);
            }
            return this;
        }

        public TService Resolve<TService>() where TService : class
        {
            lock (_instances)
            {
                object instance;
                if (_instances.TryGetValue(typeof(TService), out instance))
                {
                    return (TService)instance;
                }
                Func<IServiceResolver, object> creator;
                if (!_creators.TryGetValue(typeof(TService), out creator))
                {
                    throw new EasyNetQException("No service registered for " + typeof(TService).FullName);
                }
                instance = creator(this);
                _instances[typeof(TService)] = instance;
                if (!_created.Contains(instance)) _created.Add(instance);
                return (TService)instance;
            }
        }

        public void Dispose()
        {
            List<object> created;
            lock (_instances)
            {
                created = Enumerable.Reverse(_created).ToList();
                _created.Clear();
                _instances.Clear();
            }
            foreach (var disposable in created.OfType<IDisposable>())
            {
                try { disposable.Dispose(); } catch (Exception) { }
            }
        }
    }

    public interface IPersistentConnection : IDisposable
    {
        bool IsConnected { get; }
        ConnectionConfiguration Configuration { get; }
        IModel CreateModel();
    }

    /// <summary>
    /// Connects at once and, while the broker cannot be reached, tries again every 5 seconds; once
    /// connected, the client's automatic recovery brings the connection, its topology and its
    /// consumers back after a drop.
    /// </summary>
    public class PersistentConnection : IPersistentConnection
    {
        private readonly ConnectionFactory _factory;
        private readonly List<AmqpTcpEndpoint> _endpoints;
        private readonly IEasyNetQLogger _logger;
        private readonly IEventBus _eventBus;
        private readonly object _lock = new object();
        private readonly Timer _retryTimer;
        private IConnection _connection;
        private bool _disposed;

        public PersistentConnection(ConnectionConfiguration configuration, IEasyNetQLogger logger, IEventBus eventBus)
        {
            Configuration = configuration;
            _logger = logger;
            _eventBus = eventBus;
            _factory = new ConnectionFactory
            {
                VirtualHost = configuration.VirtualHost,
                UserName = configuration.UserName,
                Password = configuration.Password,
                RequestedConnectionTimeout = configuration.Timeout * 1000,
                RequestedHeartbeat = configuration.RequestedHeartbeat,
                AutomaticRecoveryEnabled = true,
                TopologyRecoveryEnabled = true,
                NetworkRecoveryInterval = TimeSpan.FromSeconds(5),
                UseBackgroundThreadsForIO = true
            };
            _endpoints = configuration.Hosts
                .Select(h => new AmqpTcpEndpoint(h.Host, h.Port == 0 ? configuration.Port : h.Port))
                .ToList();
            if (_endpoints.Count == 0)
            {
                _endpoints.Add(new AmqpTcpEndpoint("localhost", configuration.Port));
            }

            _retryTimer = new Timer(_ => TryConnect(), null, Timeout.Infinite, Timeout.Infinite);
            TryConnect();
        }

        public ConnectionConfiguration Configuration { get; private set; }

        public bool IsConnected
        {
            get
            {
                var connection = _connection;
                return connection != null && connection.IsOpen;
            }
        }

        private void TryConnect()
        {
            lock (_lock)
            {
                if (_disposed || _connection != null) return;
                try
                {
                    var connection = _factory.CreateConnection(_endpoints);
                    connection.ConnectionShutdown += (sender, args) => _eventBus.Publish(new ConnectionDisconnectedEvent());
                    var recovering = connection as IRecoverable;
                    if (recovering != null)
                    {
                        recovering.Recovery += (sender, args) => _eventBus.Publish(new ConnectionCreatedEvent());
                    }
                    _connection = connection;
                    _logger.InfoWrite("Connected to RabbitMQ broker {0}", connection.Endpoint);
                    _eventBus.Publish(new ConnectionCreatedEvent());
                }
                catch (Exception ex)
                {
                    _logger.ErrorWrite("Failed to connect to the RabbitMQ broker: {0}. Trying again in 5 seconds.", ex.Message);
                    _retryTimer.Change(5000, Timeout.Infinite);
                }
            }
        }

        public IModel CreateModel()
        {
            var connection = _connection;
            if (connection == null || !connection.IsOpen)
            {
                throw new EasyNetQException("The RabbitMQ broker is not connected");
            }
            return connection.CreateModel();
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _disposed = true;
                _retryTimer.Dispose();
                if (_connection != null)
                {
                    try { _connection.Close(5000); } catch (Exception) { }
                    _connection.Dispose();
                    _connection = null;
                }
            }
        }
    }

    internal static class PropertyConverter
    {
        /// <summary>
        /// Copies only delivery mode, priority, expiration, type, content type, correlation id,
        /// message id and headers onto the outgoing properties, so reply-to, timestamp, app id,
        /// user id, cluster id and content encoding never reach the broker here, whereas EasyNetQ's
        /// MessageProperties.CopyTo sets those too.
        /// </summary>
        public static void CopyTo(MessageProperties source, IBasicProperties target)
        {
            target.DeliveryMode = source.DeliveryMode;
            target.Priority = source.Priority;
            if (source.Expiration != null) target.Expiration = source.Expiration;
            if (source.Type != null) target.Type = source.Type;
            if (source.ContentType != null) target.ContentType = source.ContentType;
            if (source.CorrelationId != null) target.CorrelationId = source.CorrelationId;
            if (source.MessageId != null) target.MessageId = source.MessageId;
            if (source.Headers != null && source.Headers.Count > 0) target.Headers = new Dictionary<string, object>(source.Headers);
        }

        /// <summary>
        /// Reads back the same narrow set of fields, so reply-to, timestamp, app id, user id,
        /// cluster id and content encoding of a received message stay unset in this stub, whereas
        /// EasyNetQ's MessageProperties copies every present field from IBasicProperties.
        /// </summary>
        public static MessageProperties FromBasicProperties(IBasicProperties source)
        {
            var properties = new MessageProperties();
            if (source == null) return properties;
            if (source.IsDeliveryModePresent()) properties.DeliveryMode = source.DeliveryMode;
            if (source.IsPriorityPresent()) properties.Priority = source.Priority;
            if (source.IsExpirationPresent()) properties.Expiration = source.Expiration;
            if (source.IsTypePresent()) properties.Type = source.Type;
            if (source.IsContentTypePresent()) properties.ContentType = source.ContentType;
            if (source.IsCorrelationIdPresent()) properties.CorrelationId = source.CorrelationId;
            if (source.IsMessageIdPresent()) properties.MessageId = source.MessageId;
            if (source.IsHeadersPresent() && source.Headers != null) properties.Headers = new Dictionary<string, object>(source.Headers);
            return properties;
        }
    }

    public interface IAdvancedBus : IDisposable
    {
        bool IsConnected { get; }
        IServiceResolver Container { get; }

        IExchange ExchangeDeclare(string name, string type);

        IQueue QueueDeclare(string name, bool passive = false, bool durable = true, bool exclusive = false, bool autoDelete = false,
            int? perQueueMessageTtl = null, int? expires = null, int? maxPriority = null);

        IBinding Bind(IExchange exchange, IQueue queue, string routingKey);

        /// <summary>Publishes through the message serialization strategy, with the message's properties.</summary>
        void Publish<T>(IExchange exchange, string routingKey, bool mandatory, IMessage<T> message) where T : class;

        /// <summary>
        /// Each delivery is read back into its own type and handed on as T; a handler that throws sends the
        /// message to the default error queue. Disposing stops the consumer.
        /// </summary>
        IDisposable Consume<T>(IQueue queue, Action<IMessage<T>, MessageReceivedInfo> onMessage) where T : class;

        /// <summary>Takes one message off the queue (acknowledged at once); null when the queue is empty.</summary>
        IBasicGetResult Get(IQueue queue);
    }

    public class RabbitAdvancedBus : IAdvancedBus
    {
        private readonly ServiceContainer _container;
        private readonly IPersistentConnection _connection;
        private readonly IMessageSerializationStrategy _serializationStrategy;
        private readonly IInternalConsumerFactory _consumerFactory;
        private readonly object _modelLock = new object();
        private IModel _model;

        public RabbitAdvancedBus(ServiceContainer container)
        {
            _container = container;
            _connection = container.Resolve<IPersistentConnection>();
            _serializationStrategy = container.Resolve<IMessageSerializationStrategy>();
            _consumerFactory = container.Resolve<IInternalConsumerFactory>();
        }

        public bool IsConnected => _connection.IsConnected;

        public IServiceResolver Container => _container;

        /// <summary>Runs an operation on the shared channel, opening a new one when the last was closed by an error.</summary>
        private TResult WithModel<TResult>(Func<IModel, TResult> operation)
        {
            lock (_modelLock)
            {
                if (_model == null || _model.IsClosed)
                {
                    _model?.Dispose();
                    _model = _connection.CreateModel();
                }
                return operation(_model);
            }
        }

        public IExchange ExchangeDeclare(string name, string type)
        {
            return WithModel(m =>
            {
                m.ExchangeDeclare(name, type, true, false, null);
                return new Exchange(name);
            });
        }

        public IQueue QueueDeclare(string name, bool passive = false, bool durable = true, bool exclusive = false, bool autoDelete = false,
            int? perQueueMessageTtl = null, int? expires = null, int? maxPriority = null)
        {
            return WithModel(m =>
            {
                if (passive)
                {
                    m.QueueDeclarePassive(name);
                }
                else
                {
                    var arguments = new Dictionary<string, object>();
                    if (perQueueMessageTtl.HasValue) arguments["x-message-ttl"] = perQueueMessageTtl.Value;
                    if (expires.HasValue) arguments["x-expires"] = expires.Value;
                    if (maxPriority.HasValue) arguments["x-max-priority"] = maxPriority.Value;
                    m.QueueDeclare(name, durable, exclusive, autoDelete, arguments);
                }
                return new Queue(name, exclusive);
            });
        }

        public IBinding Bind(IExchange exchange, IQueue queue, string routingKey)
        {
            return WithModel(m =>
            {
                m.QueueBind(queue.Name, exchange.Name, routingKey, null);
                return new Binding(exchange, queue, routingKey);
            });
        }

        public void Publish<T>(IExchange exchange, string routingKey, bool mandatory, IMessage<T> message) where T : class
        {
            var serialized = _serializationStrategy.SerializeMessage(message);
            WithModel(m =>
            {
                var properties = m.CreateBasicProperties();
                PropertyConverter.CopyTo(serialized.Properties, properties);
                m.BasicPublish(exchange.Name, routingKey, mandatory, properties, serialized.Body);
                return true;
            });
        }

        public IDisposable Consume<T>(IQueue queue, Action<IMessage<T>, MessageReceivedInfo> onMessage) where T : class
        {
            return ConsumeRaw(queue, (body, properties, info) =>
            {
                var message = _serializationStrategy.DeserializeMessage(properties, body);
                var typedBody = message.GetBody() as T;
                if (typedBody == null && message.GetBody() != null)
                {
                    throw new EasyNetQException($"Cannot handle a message of type {message.MessageType} as {typeof(T)}");
                }
                onMessage(new Message<T>(typedBody, properties), info);
            });
        }

        internal IDisposable ConsumeRaw(IQueue queue, Action<byte[], MessageProperties, MessageReceivedInfo> onMessage)
        {
            var consumer = _consumerFactory.CreateConsumer();
            try
            {
                consumer.StartConsuming(_connection, queue, onMessage);
            }
            catch
            {
                consumer.Dispose();
                throw;
            }
            return consumer;
        }

        public IBasicGetResult Get(IQueue queue)
        {
            return WithModel(m =>
            {
                var result = m.BasicGet(queue.Name, true);
                if (result == null) return null;
                return (IBasicGetResult)new BasicGetResult(result.Body, PropertyConverter.FromBasicProperties(result.BasicProperties),
                    new MessageReceivedInfo
                    {
                        DeliverTag = result.DeliveryTag,
                        Redelivered = result.Redelivered,
                        Exchange = result.Exchange,
                        RoutingKey = result.RoutingKey,
                        Queue = queue.Name
                    });
            });
        }

        public void Dispose()
        {
            lock (_modelLock)
            {
                try { _model?.Close(); } catch (Exception) { }
                _model = null;
            }
            _container.Dispose();
        }
    }

    public interface IBus : IDisposable
    {
        IAdvancedBus Advanced { get; }
        bool IsConnected { get; }

        void Publish<T>(T message) where T : class;

        /// <summary>Publishes to the topic exchange of T with the topic as routing key.</summary>
        void Publish<T>(T message, string topic) where T : class;

        void Publish<T>(T message, Action<IPublishConfiguration> configure) where T : class;

        /// <summary>
        /// A queue named from T and the subscription id, bound to T's topic exchange for every topic;
        /// subscribers with different ids each get every message, those with one id share them.
        /// </summary>
        IDisposable Subscribe<T>(string subscriptionId, Action<T> onMessage, Action<ISubscriptionConfiguration> configure) where T : class;

        IDisposable Subscribe<T>(string subscriptionId, Action<T> onMessage) where T : class;
    }

    public class RabbitBus : IBus
    {
        private readonly RabbitAdvancedBus _advanced;
        private readonly IConventions _conventions;

        public RabbitBus(RabbitAdvancedBus advanced, IConventions conventions)
        {
            _advanced = advanced;
            _conventions = conventions;
        }

        public IAdvancedBus Advanced => _advanced;

        public bool IsConnected => _advanced.IsConnected;

        public void Publish<T>(T message) where T : class
        {
            Publish(message, c => { });
        }

        public void Publish<T>(T message, string topic) where T : class
        {
            Publish(message, c => c.WithTopic(topic));
        }

        public void Publish<T>(T message, Action<IPublishConfiguration> configure) where T : class
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            var configuration = new PublishConfiguration();
            configure(configuration);

            var exchange = _advanced.ExchangeDeclare(_conventions.ExchangeNamingConvention(typeof(T)), Topology.ExchangeType.Topic);
            var envelope = new Message<T>(message);
            if (configuration.Expires.HasValue)
            {
                envelope.Properties.Expiration = configuration.Expires.Value.ToString();
            }
            _advanced.Publish(exchange, configuration.Topic ?? string.Empty, false, envelope);
        }

        public IDisposable Subscribe<T>(string subscriptionId, Action<T> onMessage) where T : class
        {
            return Subscribe(subscriptionId, onMessage, c => { });
        }

        public IDisposable Subscribe<T>(string subscriptionId, Action<T> onMessage, Action<ISubscriptionConfiguration> configure) where T : class
        {
            var configuration = new SubscriptionConfiguration();
            configure(configuration);

            var queue = _advanced.QueueDeclare(_conventions.QueueNamingConvention(typeof(T), subscriptionId),
                autoDelete: configuration.AutoDelete, expires: configuration.Expires);
            var exchange = _advanced.ExchangeDeclare(_conventions.ExchangeNamingConvention(typeof(T)), Topology.ExchangeType.Topic);
            _advanced.Bind(exchange, queue, "#");

            return _advanced.Consume<T>(queue, (message, info) => onMessage(message.Body));
        }

        public void Dispose()
        {
            _advanced.Dispose();
        }
    }

    public static class RabbitHutch
    {
        /// <summary>
        /// Builds a bus from a connection string ("host=...;virtualHost=...;username=...;password=...;
        /// prefetchcount=...;timeout=...") and the services registered by registerServices, which replace
        /// the defaults. The bus connects at once, or keeps trying in the background.
        /// </summary>
        public static IBus CreateBus(string connectionString, Action<IServiceRegister> registerServices)
        {
            var configuration = ConnectionConfiguration.Parse(connectionString);
            var container = new ServiceContainer();
            container
                .Register(r => configuration)
                .Register<IEasyNetQLogger>(r => new TraceLogger())
                .Register<IEventBus>(r => new EventBus())
                .Register<ITypeNameSerializer>(r => new TypeNameSerializer())
                .Register<ISerializer>(r => new JsonNetSerializer(r.Resolve<ITypeNameSerializer>()))
                .Register<IConventions>(r => new Conventions(r.Resolve<ITypeNameSerializer>()))
                .Register<IMessageSerializationStrategy>(r => new DefaultMessageSerializationStrategy(r.Resolve<ITypeNameSerializer>(), r.Resolve<ISerializer>()))
                .Register<IPersistentConnection>(r => new PersistentConnection(r.Resolve<ConnectionConfiguration>(), r.Resolve<IEasyNetQLogger>(), r.Resolve<IEventBus>()))
                .Register<IConsumerErrorStrategy>(r => new DefaultConsumerErrorStrategy(r.Resolve<IPersistentConnection>(), r.Resolve<ISerializer>(), r.Resolve<IConventions>(), r.Resolve<ITypeNameSerializer>()))
                .Register<IHandlerRunner>(r => new HandlerRunner(r.Resolve<IEasyNetQLogger>(), r.Resolve<IConsumerErrorStrategy>()))
                .Register<IConsumerDispatcherFactory>(r => new ConsumerDispatcherFactory(r.Resolve<ConnectionConfiguration>(), r.Resolve<IEasyNetQLogger>()))
                .Register<IInternalConsumerFactory>(r => new InternalConsumerFactory(r.Resolve<IHandlerRunner>(), r.Resolve<IEasyNetQLogger>(),
                    r.Resolve<IConventions>(), r.Resolve<ConnectionConfiguration>(), r.Resolve<IConsumerDispatcherFactory>(), r.Resolve<IEventBus>()));
            registerServices?.Invoke(container);

            var advanced = new RabbitAdvancedBus(container);
            return new RabbitBus(advanced, container.Resolve<IConventions>());
        }

        public static IBus CreateBus(string connectionString)
        {
            return CreateBus(connectionString, r => { });
        }
    }
}
