// Stands in for EasyNetQ 1.x/2.x: EasyNetQ.Consumer (dispatchers, internal consumers, the handler
// runner and the default error queue), over RabbitMQ.Client 5.1.2.
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Threading;
using EasyNetQ.SystemMessages;
using EasyNetQ.Topology;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;

namespace EasyNetQ.Consumer
{
    /// <summary>Runs the queued handler calls one after another on its own thread.</summary>
    public interface IConsumerDispatcher : IDisposable
    {
        void QueueAction(Action action);

        /// <summary>Drops the calls not yet run: their messages were not acknowledged and come again.</summary>
        void OnDisconnected();
    }

    public class ConsumerDispatcher : IConsumerDispatcher
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        private readonly IEasyNetQLogger _logger;

        public ConsumerDispatcher(ConnectionConfiguration configuration, IEasyNetQLogger logger)
        {
            _logger = logger;
            var queue = _queue;
            var token = _cancellation.Token;
            var thread = new Thread(() => Run(queue, token, logger))
            {
                Name = "EasyNetQ consumer dispatch thread",
                IsBackground = configuration.UseBackgroundThreads
            };
            thread.Start();
        }

        private static void Run(BlockingCollection<Action> queue, CancellationToken token, IEasyNetQLogger logger)
        {
            try
            {
                foreach (var action in queue.GetConsumingEnumerable(token))
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        logger.ErrorWrite(ex);
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        public void QueueAction(Action action)
        {
            if (!_cancellation.IsCancellationRequested)
            {
                _queue.Add(action);
            }
        }

        public void OnDisconnected()
        {
            Action dropped;
            while (_queue.TryTake(out dropped))
            {
            }
        }

        public void Dispose()
        {
            _cancellation.Cancel();
        }
    }

    public interface IConsumerDispatcherFactory
    {
        IConsumerDispatcher GetConsumerDispatcher();
        void OnDisconnected();
    }

    /// <summary>One dispatcher shared by every consumer of the bus.</summary>
    public class ConsumerDispatcherFactory : IConsumerDispatcherFactory, IDisposable
    {
        private readonly Lazy<IConsumerDispatcher> _dispatcher;

        public ConsumerDispatcherFactory(ConnectionConfiguration configuration, IEasyNetQLogger logger)
        {
            _dispatcher = new Lazy<IConsumerDispatcher>(() => new ConsumerDispatcher(configuration, logger));
        }

        public IConsumerDispatcher GetConsumerDispatcher() { return _dispatcher.Value; }

        public void OnDisconnected()
        {
            if (_dispatcher.IsValueCreated) _dispatcher.Value.OnDisconnected();
        }

        public void Dispose()
        {
            if (_dispatcher.IsValueCreated) _dispatcher.Value.Dispose();
        }
    }

    public class ConsumerExecutionContext
    {
        public Action<byte[], MessageProperties, MessageReceivedInfo> UserHandler { get; set; }
        public byte[] Body { get; set; }
        public MessageProperties Properties { get; set; }
        public MessageReceivedInfo Info { get; set; }
        /// <summary>Acknowledges the delivery on the channel it came on.</summary>
        public Action Ack { get; set; }
    }

    public interface IHandlerRunner
    {
        void InvokeUserMessageHandler(ConsumerExecutionContext context);
    }

    /// <summary>
    /// Calls the handler; a handler that throws hands the message to the error strategy. Either way
    /// the delivery is acknowledged.
    /// </summary>
    public class HandlerRunner : IHandlerRunner
    {
        private readonly IEasyNetQLogger _logger;
        private readonly IConsumerErrorStrategy _errorStrategy;

        public HandlerRunner(IEasyNetQLogger logger, IConsumerErrorStrategy errorStrategy)
        {
            _logger = logger;
            _errorStrategy = errorStrategy;
        }

        public void InvokeUserMessageHandler(ConsumerExecutionContext context)
        {
            try
            {
                context.UserHandler(context.Body, context.Properties, context.Info);
            }
            catch (Exception ex)
            {
                _logger.ErrorWrite("Exception thrown by subscription callback, queue {0}: {1}", context.Info.Queue, ex);
                try
                {
                    _errorStrategy.HandleConsumerError(context, ex);
                }
                catch (Exception errorStrategyException)
                {
                    _logger.ErrorWrite(errorStrategyException);
                }
            }

            try
            {
                context.Ack();
            }
            catch (Exception ex)
            {
                _logger.ErrorWrite("Cannot acknowledge message from queue {0}: {1}", context.Info.Queue, ex.Message);
            }
        }
    }

    public interface IConsumerErrorStrategy
    {
        void HandleConsumerError(ConsumerExecutionContext context, Exception exception);
    }

    /// <summary>Publishes an <see cref="Error"/> describing the failed message to the default error queue.</summary>
    public class DefaultConsumerErrorStrategy : IConsumerErrorStrategy
    {
        private readonly IPersistentConnection _connection;
        private readonly ISerializer _serializer;
        private readonly IConventions _conventions;
        private readonly ITypeNameSerializer _typeNameSerializer;

        public DefaultConsumerErrorStrategy(IPersistentConnection connection, ISerializer serializer, IConventions conventions, ITypeNameSerializer typeNameSerializer)
        {
            _connection = connection;
            _serializer = serializer;
            _conventions = conventions;
            _typeNameSerializer = typeNameSerializer;
        }

        public void HandleConsumerError(ConsumerExecutionContext context, Exception exception)
        {
            var error = new Error
            {
                RoutingKey = context.Info.RoutingKey,
                Exchange = context.Info.Exchange,
                Queue = context.Info.Queue,
                Exception = exception.ToString(),
                Message = Encoding.UTF8.GetString(context.Body),
                DateTime = DateTime.UtcNow,
                BasicProperties = context.Properties
            };

            using (var model = _connection.CreateModel())
            {
                // This stub publishes straight to the error queue through the default exchange,
                // using the queue name as routing key. EasyNetQ's own strategy instead declares an
                // error exchange, binds the error queue to it, and publishes there with the failed
                // message's routing key.
                model.QueueDeclare(_conventions.ErrorQueueName, true, false, false, null);
                var properties = model.CreateBasicProperties();
                properties.Persistent = true;
                properties.Type = _typeNameSerializer.Serialize(typeof(Error));
                model.BasicPublish(string.Empty, _conventions.ErrorQueueName, false, properties, _serializer.MessageToBytes(error));
            }
        }
    }

    public interface IInternalConsumer : IDisposable
    {
        /// <summary>Starts delivering the queue's messages, handing each to onMessage through the dispatcher.</summary>
        void StartConsuming(IPersistentConnection connection, IQueue queue, Action<byte[], MessageProperties, MessageReceivedInfo> onMessage);
    }

    public class InternalConsumer : IInternalConsumer
    {
        private readonly IHandlerRunner _handlerRunner;
        private readonly IEasyNetQLogger _logger;
        private readonly IConsumerDispatcher _dispatcher;
        private readonly IConventions _conventions;
        private readonly bool _ownsDispatcher;
        private IModel _model;
        private string _consumerTag;
        private int _disposed;

        public InternalConsumer(IHandlerRunner handlerRunner, IEasyNetQLogger logger, IConsumerDispatcher dispatcher, IConventions conventions, bool ownsDispatcher)
        {
            _handlerRunner = handlerRunner;
            _logger = logger;
            _dispatcher = dispatcher;
            _conventions = conventions;
            _ownsDispatcher = ownsDispatcher;
        }

        public void StartConsuming(IPersistentConnection connection, IQueue queue, Action<byte[], MessageProperties, MessageReceivedInfo> onMessage)
        {
            _model = connection.CreateModel();
            _model.BasicQos(0, connection.Configuration.PrefetchCount, false);

            var consumer = new EventingBasicConsumer(_model);
            var model = _model;
            consumer.Received += (sender, args) =>
            {
                var context = new ConsumerExecutionContext
                {
                    UserHandler = onMessage,
                    Body = args.Body,
                    Properties = PropertyConverter.FromBasicProperties(args.BasicProperties),
                    Info = new MessageReceivedInfo
                    {
                        ConsumerTag = args.ConsumerTag,
                        DeliverTag = args.DeliveryTag,
                        Redelivered = args.Redelivered,
                        Exchange = args.Exchange,
                        RoutingKey = args.RoutingKey,
                        Queue = queue.Name
                    },
                    Ack = () => model.BasicAck(args.DeliveryTag, false)
                };
                _dispatcher.QueueAction(() => _handlerRunner.InvokeUserMessageHandler(context));
            };

            _consumerTag = _model.BasicConsume(queue.Name, false, _conventions.ConsumerTagConvention(), consumer);
            _logger.DebugWrite("Declared consumer {0} on queue {1}", _consumerTag, queue.Name);
        }

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _disposed, 1) == 1) return;
            try
            {
                if (_model != null && _model.IsOpen)
                {
                    _model.BasicCancel(_consumerTag);
                    _model.Close();
                }
            }
            catch (Exception ex)
            {
                _logger.DebugWrite("Closing consumer {0}: {1}", _consumerTag, ex.Message);
            }
            if (_ownsDispatcher)
            {
                _dispatcher.Dispose();
            }
        }
    }

    public interface IInternalConsumerFactory : IDisposable
    {
        IInternalConsumer CreateConsumer();
        void OnDisconnected();
    }

    /// <summary>Consumers that share the dispatcher of the dispatcher factory.</summary>
    public class InternalConsumerFactory : IInternalConsumerFactory
    {
        private readonly IHandlerRunner _handlerRunner;
        private readonly IEasyNetQLogger _logger;
        private readonly IConventions _conventions;
        private readonly IConsumerDispatcherFactory _dispatcherFactory;
        private readonly IDisposable _disconnectedSubscription;

        public InternalConsumerFactory(IHandlerRunner handlerRunner, IEasyNetQLogger logger, IConventions conventions,
            ConnectionConfiguration connectionConfiguration, IConsumerDispatcherFactory dispatcherFactory, IEventBus eventBus)
        {
            _handlerRunner = handlerRunner;
            _logger = logger;
            _conventions = conventions;
            _dispatcherFactory = dispatcherFactory;
            _disconnectedSubscription = eventBus.Subscribe<ConnectionDisconnectedEvent>(e => OnDisconnected());
        }

        public IInternalConsumer CreateConsumer()
        {
            return new InternalConsumer(_handlerRunner, _logger, _dispatcherFactory.GetConsumerDispatcher(), _conventions, false);
        }

        public void OnDisconnected()
        {
            _dispatcherFactory.OnDisconnected();
        }

        public void Dispose()
        {
            _disconnectedSubscription.Dispose();
            (_dispatcherFactory as IDisposable)?.Dispose();
        }
    }
}
