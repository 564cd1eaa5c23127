/*
 * Wraps the RabbitMQ .NET client behind the messaging interfaces. Connect opens one shared
 * connection, and every queue, consumer and producer obtained afterwards runs on a channel from
 * CreateModel, which throws until Connect has succeeded. GetQueue declares its queue at once.
 * GetConsumer and GetProducer check that the requested interface can be served by the one concrete
 * class each builds, let the caller configure it, and hand it back. Each producer locks its own
 * channel while publishing. BasicProperties adapts the client's message properties, turning the
 * timestamp into a DateTimeOffset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RabbitMQ.Client;

namespace Garvovex.JaldaRex.Common.Messaging.RabbitMQClient
{
    /// <summary>
    /// One RabbitMQ connection, from the host, virtual host and credentials of IRabbitOptions; queues,
    /// consumers and producers each get their own channel on it.
    /// </summary>
    public class Communication : ICommunication, ICommunicationConnection, IDisposable
    {
        private readonly IRabbitOptions _options;
        /// <summary>
        /// Guards _connection, so Connect, Disconnect and CreateModel never see it while another
        /// thread is replacing or clearing it.
        /// </summary>
        private readonly object _lock = new object();
        private IConnection _connection;

        public Communication(IRabbitOptions options)
        {
            _options = options;
        }

        /// <summary>
        /// The host option takes "host", "host:port" or a comma-separated list of them.
        /// </summary>
        public void Connect()
        {
            lock (_lock)
            {
                // Repeated calls do nothing while the connection is open.
                if (_connection != null && _connection.IsOpen)
                {
                    return;
                }

                // With automatic and topology recovery on, the client reconnects after a network
                // failure and declares again the queues, exchanges, bindings and consumers made on
                // this connection.
                var factory = new ConnectionFactory
                {
                    VirtualHost = _options.RabbitVirtualHost,
                    UserName = _options.RabbitUsername,
                    Password = _options.RabbitPassword,
                    AutomaticRecoveryEnabled = true,
                    TopologyRecoveryEnabled = true,
                    UseBackgroundThreadsForIO = true
                };
                // For example "mq1:5673, mq2" gives two endpoints: mq1 on port 5673 and mq2 on the
                // default AMQP port. Empty pieces, such as one left by a trailing comma, are
                // dropped.
                var endpoints = _options.RabbitHost
                    .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(h => AmqpTcpEndpoint.Parse(h.Trim()))
                    .ToList();
                _connection = factory.CreateConnection(endpoints);
            }
        }

        public void Disconnect()
        {
            lock (_lock)
            {
                if (_connection == null)
                {
                    return;
                }
                // Close can throw if the broker or the network has already ended the connection.
                // The object is disposed and cleared either way, so a later Connect starts fresh.
                try
                {
                    _connection.Close();
                }
                catch (Exception)
                {
                    // Already closed by the broker.
                }
                _connection.Dispose();
                _connection = null;
            }
        }

        void IDisposable.Dispose()
        {
            Disconnect();
        }

        internal IModel CreateModel()
        {
            // The check and CreateModel run under the lock, so a concurrent Disconnect cannot
            // clear the connection between them.
            lock (_lock)
            {
                if (_connection == null)
                {
                    throw new InvalidOperationException("Communication is not connected");
                }
                return _connection.CreateModel();
            }
        }

        public IQueue GetQueue(string name)
        {
            // The queue is declared on the broker before it is returned, so consumers and
            // producers can use its name at once.
            var queue = new Queue(this, name);
            queue.Connect();
            return queue;
        }

        public TConsumer GetConsumer<TConsumer>(IQueue queue, Action<TConsumer> initializeConsumer) where TConsumer : class, IConsumer
        {
            // EventingConsumer is the only consumer built here. TConsumer must be a type it
            // converts to, such as IEventingConsumer or EventingConsumer itself; any other type
            // throws.
            if (!typeof(TConsumer).IsAssignableFrom(typeof(EventingConsumer)))
            {
                throw new NotSupportedException($"No consumer of type {typeof(TConsumer)}");
            }

            var consumer = new EventingConsumer(CreateModel());
            // The initializer runs before Start, so handlers attached to Received are in place
            // before the first delivery can arrive.
            initializeConsumer?.Invoke(consumer as TConsumer);
            consumer.Start(queue.Name);
            return consumer as TConsumer;
        }

        public TProducer GetProducer<TProducer>(Action<TProducer> initializeProducer) where TProducer : class, IMultipleQueueProducer
        {
            if (!typeof(TProducer).IsAssignableFrom(typeof(FanoutProducer)))
            {
                throw new NotSupportedException($"No producer of type {typeof(TProducer)}");
            }

            // No exchange is declared here. Declare, called from the initializer or later, sets
            // the exchange name that Bind and Send use.
            var producer = new FanoutProducer(CreateModel());
            initializeProducer?.Invoke(producer as TProducer);
            return producer as TProducer;
        }

        public TProducer GetProducer<TProducer>(IQueue queue, Action<TProducer> initializeProducer) where TProducer : class, ISingleQueueProducer
        {
            if (!typeof(TProducer).IsAssignableFrom(typeof(SimpleProducer)))
            {
                throw new NotSupportedException($"No producer of type {typeof(TProducer)}");
            }

            // Each producer gets a new channel of its own, which its Dispose closes.
            var producer = new SimpleProducer(CreateModel(), queue.Name);
            initializeProducer?.Invoke(producer as TProducer);
            return producer as TProducer;
        }
    }

    /// <summary>
    /// A non-durable queue that the broker removes once its last consumer has gone.
    /// </summary>
    public class Queue : IQueue
    {
        private readonly Communication _communication;

        public Queue(Communication communication, string name)
        {
            _communication = communication;
            Name = name;
        }

        public string Name { get; }

        public void Connect()
        {
            using (var model = _communication.CreateModel())
            {
                // The flags are durable, exclusive and autoDelete. Because the queue is not
                // exclusive, channels of other connections may consume it too. The declaring
                // channel is disposed right after, while the queue itself stays on the broker.
                model.QueueDeclare(Name, false, false, true, null);
            }
        }

        public void Close()
        {
        }
    }

    /// <summary>
    /// Raises Received for each message of its queue; messages count as delivered once handed out.
    /// </summary>
    public class EventingConsumer : IEventingConsumer, IDisposable
    {
        private readonly IModel _model;

        public EventingConsumer(IModel model)
        {
            _model = model;
        }

        public event EventHandler<IReceivedEventArgs> Received;

        internal void Start(string queueName)
        {
            var consumer = new RabbitMQ.Client.Events.EventingBasicConsumer(_model);
            consumer.Received += (sender, args) =>
            {
                Received?.Invoke(this, new ReceivedEventArgs
                {
                    BasicProperties = new BasicProperties(args.BasicProperties),
                    Body = args.Body
                });
            };
            // With autoAck set to true, the broker forgets a message as soon as it is sent. A
            // message lost in a failing Received handler is therefore not delivered again.
            _model.BasicConsume(queueName, true, consumer);
        }

        public void Dispose()
        {
            // Disposing the channel also ends the consumer that Start registered on it.
            _model.Dispose();
        }
    }

    public class ReceivedEventArgs : EventArgs, IReceivedEventArgs
    {
        public IBasicProperties BasicProperties { get; set; }
        public byte[] Body { get; set; }
    }

    /// <summary>
    /// Sends through the default exchange, routed by the queue name.
    /// </summary>
    public class SimpleProducer : ISimpleProducer, IDisposable
    {
        private readonly IModel _model;
        private readonly string _queueName;

        public SimpleProducer(IModel model, string queueName)
        {
            _model = model;
            _queueName = queueName;
        }

        public void Send(byte[] body)
        {
            Send(body, null);
        }

        public void Send(byte[] body, IDictionary<string, object> arguments)
        {
            // A channel must not be used from two threads at once, so each send holds a lock on
            // it. FanoutProducer locks its channel the same way.
            lock (_model)
            {
                var properties = _model.CreateBasicProperties();
                if (arguments != null)
                {
                    // The headers are copied into a new dictionary, so the caller can change its
                    // own dictionary after Send without touching the message.
                    properties.Headers = new Dictionary<string, object>(arguments);
                }
                // The empty exchange name means the broker's default exchange, which routes by
                // queue name. With mandatory set to false, a message whose queue does not exist is
                // dropped without notice.
                _model.BasicPublish(string.Empty, _queueName, false, properties, body);
            }
        }

        public void Dispose()
        {
            _model.Dispose();
        }
    }

    /// <summary>
    /// A fanout exchange: every queue bound to it gets a copy of what is sent.
    /// </summary>
    public class FanoutProducer : IFanoutProducer, IDisposable
    {
        private readonly IModel _model;
        private string _exchangeName;

        public FanoutProducer(IModel model)
        {
            _model = model;
        }

        public void Declare(string name)
        {
            lock (_model)
            {
                // The exchange is neither durable nor auto-deleted. It lasts until the broker
                // restarts, even while no queue is bound to it.
                _model.ExchangeDeclare(name, ExchangeType.Fanout, false, false, null);
                _exchangeName = name;
            }
        }

        public void Bind(IQueue queue)
        {
            lock (_model)
            {
                // A fanout exchange ignores routing keys, so the binding key is left empty, as is
                // the routing key in Send.
                _model.QueueBind(queue.Name, _exchangeName, string.Empty, null);
            }
        }

        public void Send(byte[] body)
        {
            Send(body, null);
        }

        public void Send(byte[] body, IDictionary<string, object> arguments)
        {
            lock (_model)
            {
                var properties = _model.CreateBasicProperties();
                if (arguments != null)
                {
                    properties.Headers = new Dictionary<string, object>(arguments);
                }
                _model.BasicPublish(_exchangeName, string.Empty, false, properties, body);
            }
        }

        public void Dispose()
        {
            _model.Dispose();
        }
    }

    /// <summary>
    /// The properties of a received message, over the client's own.
    /// </summary>
    public class BasicProperties : IBasicProperties
    {
        private readonly RabbitMQ.Client.IBasicProperties _inner;

        public BasicProperties(RabbitMQ.Client.IBasicProperties inner)
        {
            _inner = inner;
        }

        public string ContentEncoding { get => _inner.ContentEncoding; set => _inner.ContentEncoding = value; }
        public string ContentType { get => _inner.ContentType; set => _inner.ContentType = value; }
        public string Expiration { get => _inner.Expiration; set => _inner.Expiration = value; }
        public IDictionary<string, object> Headers { get => _inner.Headers; set => _inner.Headers = value; }
        public string MessageId { get => _inner.MessageId; set => _inner.MessageId = value; }
        public byte Priority { get => _inner.Priority; set => _inner.Priority = value; }
        /// <summary>
        /// AMQP timestamps hold whole Unix seconds. A value set as 12:00:00.750 UTC therefore reads
        /// back as 12:00:00 UTC.
        /// </summary>
        public DateTimeOffset Timestamp
        {
            get => DateTimeOffset.FromUnixTimeSeconds(_inner.Timestamp.UnixTime);
            set => _inner.Timestamp = new AmqpTimestamp(value.ToUnixTimeSeconds());
        }
        public string Type { get => _inner.Type; set => _inner.Type = value; }
        public string UserId { get => _inner.UserId; set => _inner.UserId = value; }

        public void ClearContentEncoding() => _inner.ClearContentEncoding();
        public void ClearContentType() => _inner.ClearContentType();
        public void ClearExpiration() => _inner.ClearExpiration();
        public void ClearHeaders() => _inner.ClearHeaders();
        public void ClearMessageId() => _inner.ClearMessageId();
        public void ClearPriority() => _inner.ClearPriority();
        public void ClearTimestamp() => _inner.ClearTimestamp();
        public void ClearType() => _inner.ClearType();
        public void ClearUserId() => _inner.ClearUserId();
        public bool IsContentEncodingPresent() => _inner.IsContentEncodingPresent();
        public bool IsContentTypePresent() => _inner.IsContentTypePresent();
        public bool IsExpirationPresent() => _inner.IsExpirationPresent();
        public bool IsHeadersPresent() => _inner.IsHeadersPresent();
        public bool IsMessageIdPresent() => _inner.IsMessageIdPresent();
        public bool IsPriorityPresent() => _inner.IsPriorityPresent();
        public bool IsTimestampPresent() => _inner.IsTimestampPresent();
        public bool IsTypePresent() => _inner.IsTypePresent();
        public bool IsUserIdPresent() => _inner.IsUserIdPresent();

        /// <summary>
        /// Only fields that are present are copied. An absent field stays absent in the copy
        /// instead of becoming a default, such as a Priority of 0.
        /// </summary>
        public object Clone()
        {
            var copy = new RabbitMQ.Client.Framing.BasicProperties();
            if (IsContentEncodingPresent()) copy.ContentEncoding = ContentEncoding;
            if (IsContentTypePresent()) copy.ContentType = ContentType;
            if (IsExpirationPresent()) copy.Expiration = Expiration;
            // The copy gets its own headers dictionary, so keys can be added or removed on it
            // without changing the original. The values inside are shared.
            if (IsHeadersPresent()) copy.Headers = Headers == null ? null : new Dictionary<string, object>(Headers);
            if (IsMessageIdPresent()) copy.MessageId = MessageId;
            if (IsPriorityPresent()) copy.Priority = Priority;
            // The raw AmqpTimestamp is copied from _inner, skipping the conversion through
            // DateTimeOffset.
            if (_inner.IsTimestampPresent()) copy.Timestamp = _inner.Timestamp;
            if (IsTypePresent()) copy.Type = Type;
            if (IsUserIdPresent()) copy.UserId = UserId;
            return new BasicProperties(copy);
        }
    }
}
