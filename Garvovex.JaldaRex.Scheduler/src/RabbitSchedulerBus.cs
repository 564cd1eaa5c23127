/*
 * Wraps an EasyNetQ bus for the scheduler. Subscriptions for engine output and for inbound
 * scheduler messages share one random subscription id per instance. Broadcasts are published with
 * a per-message expiry.
 */
using System;
using log4net;
using Newtonsoft.Json;
using EasyNetQ;
using EasyNetQ.FluentConfiguration;
using Garvovex.JaldaRex.Common;
using Garvovex.JaldaRex.Common.Engine;
using Garvovex.JaldaRex.Common.Messages;
using Garvovex.JaldaRex.Common.Utils;

namespace Garvovex.JaldaRex.Scheduler
{
	public class RabbitSchedulerBus : ISchedulerBus
	{
		private readonly IBus _bus;
		private readonly string _subscriptionId;
		private readonly NPLog _log = NPLogManager.GetLogger(typeof(RabbitSchedulerBus));

		/// <summary>
		/// Each instance gets its own id, so separate scheduler instances consume from separate
		/// queues and each receives its own copy.
		/// </summary>
		public RabbitSchedulerBus(IBus bus)
		{
			_bus = bus;

			// Create a unique subscription id (like a unique unnamed queue id)
			_subscriptionId = Guid.NewGuid().ToString("N");
		}

		public IDisposable SubscribeToEngine<T>(Action<T> onMessage) where T : EngineOutputMessage
		{
			// No auto-delete keeps the queue through a disconnect, but it expires after 10 * 60 *
			// 1000 = 600000 ms, ten minutes, unused. Subscribe uses the same settings.
			return _bus.Subscribe(_subscriptionId, onMessage, x => x.WithAutoDelete(false).WithExpires(10 * 60 * 1000));
		}

		public IDisposable Subscribe<T>(Action<T> onMessage) where T : SchedulerInboundMessage
		{
			return _bus.Subscribe(_subscriptionId, onMessage, x => x.WithAutoDelete(false).WithExpires(10 * 60 * 1000));
		}

		public void PublishBroadcast<T>(T message, int ttl) where T : class
		{
			// The ttl (ms) becomes the message expiration, so a broadcast nobody reads in time is dropped.
			_bus.Publish(message, c => c.WithExpires(ttl));
			_log.DebugFormat("Published BROADCAST outbound message. Message:\n{0}", JsonConvert.SerializeObject(message));
		}

		private string GetTopicForEngine(Guid engineId)
		{
			return "engine." + engineId.ToString("N");
		}

		public bool IsConnected { get { return _bus.IsConnected; } }
	}
}
