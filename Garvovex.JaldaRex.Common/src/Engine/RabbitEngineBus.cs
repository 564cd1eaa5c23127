/*
 * Publishes engine output messages on an EasyNetQ bus, stamping each message with this engine's id
 * before sending. Messages go to a topic derived from the engine id given to the constructor,
 * optionally with an expiry, and each publish is logged at debug level as JSON. Connection state
 * is read straight from the underlying bus.
 */
using System;
using System.Collections.Concurrent;
using System.Net.NetworkInformation;
using Garvovex.JaldaRex.Common.Configuration;
using Garvovex.JaldaRex.Common.Messages;
using Garvovex.JaldaRex.Common.Utils;
using EasyNetQ;
using Newtonsoft.Json;

namespace Garvovex.JaldaRex.Common.Engine
{
    public class RabbitEngineBus : IEngineBus
    {
        private readonly IBus _bus;
        private readonly string _topic;
        public Guid EngineId { get; set; }
        private readonly NPLog _log = NPLogManager.GetLogger(typeof(RabbitEngineBus));

        public RabbitEngineBus(IBus bus, Guid engineId)
        {
            if (bus == null)
            {
                throw new ArgumentNullException(nameof(bus));
            }

            _bus = bus;
            EngineId = engineId;
            // The "N" format gives 32 hex digits without hyphens, e.g.
            // engine.3f2504e04f8941d39a0c0305e82c3301. The topic is fixed here, so assigning
            // EngineId later changes the stamped id but not the topic.
            _topic = $"engine.{engineId.ToString("N")}";
        }

        public void Publish<T>(T message) where T : EngineOutputMessage
        {
            // Overwrites any EngineId already set on the message.
            message.EngineId = EngineId;
            _bus.Publish(message, _topic);
            _log.DebugFormat("Published TOPIC outbound message for topic {0}. Message:\n{1}", _topic, JsonConvert.SerializeObject(message), null);
        }

        public void Publish<T>(T message, int ttl) where T : EngineOutputMessage
        {
            message.EngineId = EngineId;
            // Same topic as the plain overload, plus an expiry taken from ttl.
            _bus.Publish(message, c => c.WithTopic(_topic).WithExpires(ttl));
            _log.DebugFormat("Published TOPIC outbound message with TTL for topic {0}. Message:\n{1}", _topic, JsonConvert.SerializeObject(message), null);
        }

        public bool IsConnected => _bus.IsConnected;
    }
}
