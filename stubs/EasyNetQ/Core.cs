// Stands in for EasyNetQ 1.x/2.x: the core types (messages, properties, conventions, serializers,
// configuration, logger, event bus) that the code calls, over RabbitMQ.Client 5.1.2.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace EasyNetQ
{
    public class EasyNetQException : Exception
    {
        public EasyNetQException(string message) : base(message) { }
        public EasyNetQException(string message, Exception inner) : base(message, inner) { }
    }

    public static class Preconditions
    {
        public static void CheckNotNull<T>(T value, string name) where T : class
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }
    }

    public class MessageProperties
    {
        public byte Priority { get; set; }
        /// <summary>Per-message TTL in milliseconds, as text; null for none.</summary>
        public string Expiration { get; set; }
        public string Type { get; set; }
        public string ContentType { get; set; }
        public string CorrelationId { get; set; }
        public string MessageId { get; set; }
        /// <summary>
        /// This stub makes every message persistent (2) from the start. In EasyNetQ, the delivery
        /// mode is set when the bus publishes, by its delivery-mode strategy.
        /// </summary>
        public byte DeliveryMode { get; set; } = 2;
        public IDictionary<string, object> Headers { get; set; } = new Dictionary<string, object>();
    }

    public interface IMessage
    {
        MessageProperties Properties { get; }
        Type MessageType { get; }
        object GetBody();
    }

    public interface IMessage<out T> : IMessage
    {
        T Body { get; }
    }

    public class Message<T> : IMessage<T>
    {
        public Message(T body) : this(body, new MessageProperties()) { }

        public Message(T body, MessageProperties properties)
        {
            Body = body;
            Properties = properties ?? new MessageProperties();
            // The body's own type travels with the message, so a body sent as an interface is read
            // back as the class it was.
            MessageType = body == null ? typeof(T) : body.GetType();
        }

        public T Body { get; private set; }
        public MessageProperties Properties { get; private set; }
        public Type MessageType { get; private set; }
        public object GetBody() { return Body; }
    }

    public class MessageReceivedInfo
    {
        public string ConsumerTag { get; set; }
        public ulong DeliverTag { get; set; }
        public bool Redelivered { get; set; }
        public string Exchange { get; set; }
        public string RoutingKey { get; set; }
        public string Queue { get; set; }
    }

    public interface IBasicGetResult
    {
        byte[] Body { get; }
        MessageProperties Properties { get; }
        MessageReceivedInfo Info { get; }
    }

    public class BasicGetResult : IBasicGetResult
    {
        public BasicGetResult(byte[] body, MessageProperties properties, MessageReceivedInfo info)
        {
            Body = body;
            Properties = properties;
            Info = info;
        }

        public byte[] Body { get; private set; }
        public MessageProperties Properties { get; private set; }
        public MessageReceivedInfo Info { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public class QueueAttribute : Attribute
    {
        public QueueAttribute(string queueName)
        {
            QueueName = queueName ?? string.Empty;
        }

        public string QueueName { get; private set; }
        public string ExchangeName { get; set; }
    }

    public static class ReflectionHelpers
    {
        public static IEnumerable<TAttribute> GetAttributes<TAttribute>(this Type type) where TAttribute : Attribute
        {
            return type.GetCustomAttributes(typeof(TAttribute), true).Cast<TAttribute>();
        }
    }

    public interface ITypeNameSerializer
    {
        string Serialize(Type type);
        Type DeSerialize(string typeName);
    }

    /// <summary>"Full.Type.Name:AssemblyName", read back with Type.GetType.</summary>
    public class TypeNameSerializer : ITypeNameSerializer
    {
        /// <summary>
        /// This stub puts no length limit on the name. EasyNetQ's serializer rejects a name longer
        /// than AMQP's 255-character short string.
        /// </summary>
        public string Serialize(Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            return type.FullName + ":" + type.Assembly.GetName().Name;
        }

        public Type DeSerialize(string typeName)
        {
            if (typeName == null) throw new ArgumentNullException(nameof(typeName));
            var split = typeName.LastIndexOf(':');
            if (split <= 0)
            {
                throw new EasyNetQException("Cannot find type " + typeName);
            }
            var type = Type.GetType(typeName.Substring(0, split) + ", " + typeName.Substring(split + 1));
            if (type == null)
            {
                throw new EasyNetQException("Cannot find type " + typeName);
            }
            return type;
        }
    }

    public interface ISerializer
    {
        byte[] MessageToBytes<T>(T message) where T : class;
        T BytesToMessage<T>(byte[] bytes);
        object BytesToMessage(string typeName, byte[] bytes);
    }

    /// <summary>Json.NET, UTF-8; the default when no serializer is registered.</summary>
    public class JsonNetSerializer : ISerializer
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };
        private readonly ITypeNameSerializer _typeNameSerializer;

        public JsonNetSerializer(ITypeNameSerializer typeNameSerializer)
        {
            _typeNameSerializer = typeNameSerializer;
        }

        public byte[] MessageToBytes<T>(T message) where T : class
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message, Settings));
        }

        public T BytesToMessage<T>(byte[] bytes)
        {
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(bytes), Settings);
        }

        public object BytesToMessage(string typeName, byte[] bytes)
        {
            return JsonConvert.DeserializeObject(Encoding.UTF8.GetString(bytes), _typeNameSerializer.DeSerialize(typeName), Settings);
        }
    }

    public class SerializedMessage
    {
        public SerializedMessage(MessageProperties properties, byte[] body)
        {
            Properties = properties;
            Body = body;
        }

        public MessageProperties Properties { get; private set; }
        public byte[] Body { get; private set; }
    }

    public interface IMessageSerializationStrategy
    {
        SerializedMessage SerializeMessage(IMessage message);
        IMessage DeserializeMessage(MessageProperties properties, byte[] body);
    }

    /// <summary>The body's type name goes into the Type property; reading turns it back into the type.</summary>
    public class DefaultMessageSerializationStrategy : IMessageSerializationStrategy
    {
        private readonly ITypeNameSerializer _typeNameSerializer;
        private readonly ISerializer _serializer;

        public DefaultMessageSerializationStrategy(ITypeNameSerializer typeNameSerializer, ISerializer serializer)
        {
            _typeNameSerializer = typeNameSerializer;
            _serializer = serializer;
        }

        /// <summary>
        /// This stub leaves CorrelationId as it was given. EasyNetQ's strategy fills an empty one
        /// from its correlation-id strategy.
        /// </summary>
        public SerializedMessage SerializeMessage(IMessage message)
        {
            var body = _serializer.MessageToBytes(message.GetBody());
            message.Properties.Type = _typeNameSerializer.Serialize(message.MessageType);
            return new SerializedMessage(message.Properties, body);
        }

        public IMessage DeserializeMessage(MessageProperties properties, byte[] body)
        {
            var type = _typeNameSerializer.DeSerialize(properties.Type);
            var messageBody = _serializer.BytesToMessage(properties.Type, body);
            return (IMessage)Activator.CreateInstance(typeof(Message<>).MakeGenericType(type), messageBody, properties);
        }
    }

    public delegate string ExchangeNameConvention(Type messageType);
    public delegate string QueueNameConvention(Type messageType, string subscriptionId);

    public interface IConventions
    {
        ExchangeNameConvention ExchangeNamingConvention { get; }
        QueueNameConvention QueueNamingConvention { get; }
        string ErrorQueueName { get; }
        Func<string> ConsumerTagConvention { get; }
    }

    public class Conventions : IConventions
    {
        /// <summary>
        /// These conventions ignore QueueAttribute. EasyNetQ's conventions take the queue and
        /// exchange names from that attribute when a message type carries one.
        /// </summary>
        public Conventions(ITypeNameSerializer typeNameSerializer)
        {
            ExchangeNamingConvention = typeNameSerializer.Serialize;
            QueueNamingConvention = (messageType, subscriptionId) => typeNameSerializer.Serialize(messageType) + "_" + subscriptionId;
        }

        public ExchangeNameConvention ExchangeNamingConvention { get; set; }
        public QueueNameConvention QueueNamingConvention { get; set; }
        public string ErrorQueueName { get; set; } = "EasyNetQ_Default_Error_Queue";
        public Func<string> ConsumerTagConvention { get; set; } = () => Guid.NewGuid().ToString();
    }

    public class HostConfiguration
    {
        public string Host { get; set; }
        public ushort Port { get; set; }
    }

    public class ConnectionConfiguration
    {
        public IEnumerable<HostConfiguration> Hosts { get; set; } = new List<HostConfiguration>();
        public ushort Port { get; set; } = 5672;
        public string VirtualHost { get; set; } = "/";
        public string UserName { get; set; } = "guest";
        public string Password { get; set; } = "guest";
        /// <summary>Seconds.</summary>
        public ushort Timeout { get; set; } = 10;
        public ushort PrefetchCount { get; set; } = 50;
        public ushort RequestedHeartbeat { get; set; } = 10;
        public bool UseBackgroundThreads { get; set; }

        /// <summary>
        /// Reads "host=a:1,b;virtualHost=/;username=u;password=p;prefetchcount=1;timeout=10".
        /// </summary>
        public static ConnectionConfiguration Parse(string connectionString)
        {
            var configuration = new ConnectionConfiguration();
            string hosts = "localhost";
            // This parser knows only the keys in the switch below and throws on any other key.
            // EasyNetQ's own connection-string parser accepts more keys, such as publisherConfirms
            // and persistentMessages.
            foreach (var part in connectionString.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var eq = part.IndexOf('=');
                if (eq <= 0)
                {
                    throw new EasyNetQException("Invalid connection string part: " + part);
                }
                var key = part.Substring(0, eq).Trim().ToLowerInvariant();
                var value = part.Substring(eq + 1).Trim();
                switch (key)
                {
                    case "host": hosts = value; break;
                    case "port": configuration.Port = ushort.Parse(value); break;
                    case "virtualhost": configuration.VirtualHost = value; break;
                    case "username": configuration.UserName = value; break;
                    case "password": configuration.Password = value; break;
                    case "prefetchcount": configuration.PrefetchCount = ushort.Parse(value); break;
                    case "timeout": configuration.Timeout = ushort.Parse(value); break;
                    case "requestedheartbeat": configuration.RequestedHeartbeat = ushort.Parse(value); break;
                    default: throw new EasyNetQException("Unknown connection string key: " + key);
                }
            }

            configuration.Hosts = hosts.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(h =>
            {
                var colon = h.LastIndexOf(':');
                return colon > 0
                    ? new HostConfiguration { Host = h.Substring(0, colon).Trim(), Port = ushort.Parse(h.Substring(colon + 1)) }
                    : new HostConfiguration { Host = h.Trim(), Port = 0 };
            }).ToList();
            return configuration;
        }
    }

    public interface IEasyNetQLogger
    {
        void DebugWrite(string format, params object[] args);
        void InfoWrite(string format, params object[] args);
        void ErrorWrite(string format, params object[] args);
        void ErrorWrite(Exception exception);
    }

    /// <summary>Errors go to the trace listeners; debug and info lines are dropped.</summary>
    public class TraceLogger : IEasyNetQLogger
    {
        public void DebugWrite(string format, params object[] args) { }
        public void InfoWrite(string format, params object[] args) { }
        public void ErrorWrite(string format, params object[] args)
        {
            System.Diagnostics.Trace.TraceError(args.Length == 0 ? format : string.Format(format, args));
        }
        public void ErrorWrite(Exception exception)
        {
            System.Diagnostics.Trace.TraceError(exception.ToString());
        }
    }

    public interface IEventBus
    {
        void Publish<TEvent>(TEvent @event);
        IDisposable Subscribe<TEvent>(Action<TEvent> eventHandler);
    }

    public class EventBus : IEventBus
    {
        private readonly List<KeyValuePair<Type, Action<object>>> _handlers = new List<KeyValuePair<Type, Action<object>>>();

        public void Publish<TEvent>(TEvent @event)
        {
            List<Action<object>> handlers;
            lock (_handlers)
            {
                handlers = _handlers.Where(h => h.Key == typeof(TEvent)).Select(h => h.Value).ToList();
            }
            foreach (var handler in handlers)
            {
                handler(@event);
            }
        }

        public IDisposable Subscribe<TEvent>(Action<TEvent> eventHandler)
        {
            var entry = new KeyValuePair<Type, Action<object>>(typeof(TEvent), e => eventHandler((TEvent)e));
            lock (_handlers)
            {
                _handlers.Add(entry);
            }
            return new ActionDisposable(() => { lock (_handlers) { _handlers.Remove(entry); } });
        }
    }

    public class ConnectionCreatedEvent { }
    public class ConnectionDisconnectedEvent { }

    internal class ActionDisposable : IDisposable
    {
        private Action _action;
        public ActionDisposable(Action action) { _action = action; }
        public void Dispose()
        {
            var action = System.Threading.Interlocked.Exchange(ref _action, null);
            action?.Invoke();
        }
    }
}

namespace EasyNetQ.SystemMessages
{
    /// <summary>What a consumer's failed message becomes in the default error queue.</summary>
    public class Error
    {
        public string RoutingKey { get; set; }
        public string Exchange { get; set; }
        public string Queue { get; set; }
        public string Exception { get; set; }
        public string Message { get; set; }
        public DateTime DateTime { get; set; }
        public MessageProperties BasicProperties { get; set; }
    }
}
