/*
 * Declares the scheduler's message bus: subscriptions to engine output or inbound scheduler
 * messages return disposables, broadcasts carry a time-to-live, and connection state is exposed.
 */
using System;
using Garvovex.JaldaRex.Common.Messages;

namespace Garvovex.JaldaRex.Scheduler
{
	public interface ISchedulerBus
	{
		IDisposable SubscribeToEngine<T>(Action<T> onMessage) where T : EngineOutputMessage;
		IDisposable Subscribe<T>(Action<T> onMessage) where T : SchedulerInboundMessage;
		void PublishBroadcast<T>(T message, int ttl) where T : class;
		bool IsConnected { get; }
	}
}
