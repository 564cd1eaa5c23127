/*
 * Declares the RabbitMQ exchange and queue names shared by the application and provides the base
 * routine that declares a direct exchange and a queue and binds them. Queue declaration is retried
 * with a short, growing pause before the error is logged and rethrown. When hashing is requested,
 * the queue name is replaced by a SHA-1 based routing key, which is cached per name and also used
 * as the declared queue's name.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Threading;
using System.Security.Cryptography;
using EasyNetQ;
using EasyNetQ.Topology;
using Garvovex.JaldaRex.Common.Utils;

namespace Garvovex.JaldaRex.Common.Messages
{
    public class RabbitTopologyBase
    {
        public const string ContentNodeRequestExchange = "cnrrequest_exchange";
        public const string ContentNodeResponseExchange = "cnrresponse_exchange";
        public const string EngineExchange = "engine_exchange";        
        public const string ContentNodeResponseQueueBindingKey = "cnrresponse_queue";
        public const string EngineStatusMessageQueueBindingKey = "engineallocationstatus_queue";

        public const string ReportProductionRequestsExchange = "reportrequest_exchange";
        public const string ReportProductionResponseExchange = "reportresponse_exchange";
        public const string ReportProductionRequestsQueue = "reportrequest_queue";
        public const string ReportProductionResponseQueue = "reportresponse_queue";

        public const string OnDemandRequestExchange = "ondemandrequest_exchange";
        public const string OnDemandRequestQueue = "ondemandrequest_queue";
        public const string OnDemandAbortQueue = "ondemandrequest_abort_queue";

        public const string PlanMonitorRequestExchange = "planmonitorrequest_exchange";
        public const string PlanMonitorRequestQueue = "planmonitorrequest_queue";

        //messages with priority should be only published to queues with priority enabled
        //setting priority to message more than max priority of a queue is not an ERROR and rabbitmq will be fine and just process it as equal to max priority
        public static readonly int? MaxPriority = 10;

        protected readonly IAdvancedBus _bus;
        protected NPLog Log = NPLogManager.GetLogger(typeof(RabbitTopologyBase));
        /// <summary>
        /// Caches the hashed routing key per queue name, so each name is hashed once and concurrent
        /// callers reuse the same string.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _routingKeys = new ConcurrentDictionary<string, string>();
        private const int PrepareQueueAttempts = 3;

        public RabbitTopologyBase(IAdvancedBus bus)
        {
            _bus = bus;
        }

        /// <summary>
        /// Returns the declared queue and passes the exchange and routing key back through the out
        /// parameters. Any exception in declare or bind triggers a retry.
        /// </summary>
        protected IQueue InternalPrepareQueue(string exchangeName, string queueName, bool useHashAsRoutingKey, bool queueDurability, int? maxPriority, out IExchange exchange, out string routingKey)
        {            
            IQueue queue = null;
            routingKey = null;
            exchange = null;

            for (var attemptCounter = 0; attemptCounter < PrepareQueueAttempts; attemptCounter++)
            {
                try
                {
                    exchange = _bus.ExchangeDeclare(exchangeName, ExchangeType.Direct);
                    // On a retry the key computed by an earlier attempt is reused. Without
                    // hashing, the queue name itself serves as the routing key.
                    routingKey = useHashAsRoutingKey ?
                        (routingKey ?? _routingKeys.GetOrAdd(queueName, (name) => ComputeRoutingKey(queueName))) :
                        queueName;

                    // The queue is named after the routing key, so with hashing its actual name is
                    // the "CNR-" hash rather than queueName.
                    queue = _bus.QueueDeclare(routingKey, durable: queueDurability, exclusive: false, maxPriority: maxPriority);
                    _bus.Bind(exchange, queue, routingKey);
                }
                catch (Exception ex)
                {
                    if (attemptCounter < PrepareQueueAttempts - 1)
                    {
                        // Pauses 50 ms after the first failure and 100 ms after the second; the
                        // third failure falls through to be logged and rethrown.
                        Thread.Sleep(50 * (attemptCounter + 1));
                        continue;
                    }

                    var preparingError = $"Failed {PrepareQueueAttempts} times to prepare queue with exchange name {exchangeName} and queue name {queueName}";
                    Log.Error(ex.GetErrorMessage(preparingError));
                    throw;
                }

                // Stops retrying once declare and bind have both succeeded.
                break;
            }

            return queue;
        }

        /// <summary>
        /// Hashes the given string with SHA-1 and renders the 20 hash bytes as 40 lowercase hex
        /// digits after a "CNR-" prefix, a 44-character key. The same input always yields the same
        /// key.
        /// </summary>
        public static string ComputeRoutingKey(string connectionString)
        {
            // Encoding.Unicode produces UTF-16 little-endian bytes, so the key differs from one
            // computed over UTF-8 bytes of the same text.
            var bytes = Encoding.Unicode.GetBytes(connectionString);
            using (var sha1Hash = new SHA1Managed())
            {
                var hash = sha1Hash.ComputeHash(bytes);
                var routingKeyBuilder = new StringBuilder(hash.Length * 2);

                foreach (var b in hash)
                {
                    routingKeyBuilder.Append(b.ToString("x2"));
                }

                return $"CNR-{routingKeyBuilder}";
            }
        }
    }
}
