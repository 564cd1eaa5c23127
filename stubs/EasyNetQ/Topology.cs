// Stands in for EasyNetQ 1.x/2.x: EasyNetQ.Topology (exchange, queue and binding handles) and the
// subscription and publish settings of EasyNetQ.FluentConfiguration / EasyNetQ.Producer.
using System.Collections.Generic;

namespace EasyNetQ.Topology
{
    public static class ExchangeType
    {
        public const string Direct = "direct";
        public const string Topic = "topic";
        public const string Fanout = "fanout";
        public const string Header = "headers";
    }

    public interface IExchange
    {
        string Name { get; }
    }

    public interface IQueue
    {
        string Name { get; }
        bool IsExclusive { get; }
    }

    public interface IBinding
    {
        IExchange Exchange { get; }
        IQueue Queue { get; }
        string RoutingKey { get; }
    }

    public class Exchange : IExchange
    {
        public Exchange(string name) { Name = name; }
        public string Name { get; private set; }
    }

    public class Queue : IQueue
    {
        public Queue(string name, bool isExclusive) { Name = name; IsExclusive = isExclusive; }
        public string Name { get; private set; }
        public bool IsExclusive { get; private set; }
    }

    public class Binding : IBinding
    {
        public Binding(IExchange exchange, IQueue queue, string routingKey)
        {
            Exchange = exchange;
            Queue = queue;
            RoutingKey = routingKey;
        }

        public IExchange Exchange { get; private set; }
        public IQueue Queue { get; private set; }
        public string RoutingKey { get; private set; }
    }
}

namespace EasyNetQ.FluentConfiguration
{
    public interface ISubscriptionConfiguration
    {
        /// <summary>Whether the subscription queue goes away when its last consumer leaves.</summary>
        ISubscriptionConfiguration WithAutoDelete(bool autoDelete = true);

        /// <summary>Milliseconds that the subscription queue may stay unused before the broker drops it.</summary>
        ISubscriptionConfiguration WithExpires(int expires);
    }

    public class SubscriptionConfiguration : ISubscriptionConfiguration
    {
        public bool AutoDelete { get; private set; }
        public int? Expires { get; private set; }
        /// <summary>
        /// This stub's interface has no WithTopic, so the list fills only through its own Add. In
        /// EasyNetQ, WithTopic adds to it, and a subscription left with no topic binds with "#".
        /// </summary>
        public IList<string> Topics { get; } = new List<string>();

        public ISubscriptionConfiguration WithAutoDelete(bool autoDelete = true)
        {
            AutoDelete = autoDelete;
            return this;
        }

        public ISubscriptionConfiguration WithExpires(int expires)
        {
            Expires = expires;
            return this;
        }
    }
}

namespace EasyNetQ.Producer
{
    public interface IPublishConfiguration
    {
        IPublishConfiguration WithTopic(string topic);

        /// <summary>Per-message TTL in milliseconds.</summary>
        IPublishConfiguration WithExpires(int expires);
    }

    public class PublishConfiguration : IPublishConfiguration
    {
        public string Topic { get; private set; } = string.Empty;
        public int? Expires { get; private set; }

        public IPublishConfiguration WithTopic(string topic)
        {
            Topic = topic;
            return this;
        }

        public IPublishConfiguration WithExpires(int expires)
        {
            Expires = expires;
            return this;
        }
    }
}
