using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using EasyNetQ;
using Garvovex.JaldaRex.Common.Messages;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.Printing;

using NPLogger = Garvovex.JaldaRex.Common.Utils.NPLog;
using NPLFactory = Garvovex.JaldaRex.Common.Utils.NPLogManager;

namespace Garvovex.JaldaRex.Engine.Consumer
{
	// This class has to be a singleton per engine
	public class EngineResponseDispatcher : IEngineResponseDispatcher, IDisposable
	{
		private readonly NPLogger _log = NPLFactory.GetLogger(typeof(EngineResponseDispatcher));
		private readonly IContentResolutionRabbitTopology _topology;

		// Producer/consumer collections prevent race conditions and low level issues (no additional locking from the parts of both consumers and producers)
		private readonly BlockingCollection<IContentResponse> _responsesToSend = new BlockingCollection<IContentResponse>(new ConcurrentQueue<IContentResponse>());

		public EngineResponseDispatcher(Options options, IContentResolutionRabbitTopology rabbit)
		{
			if (options == null)
			{
				throw new ArgumentNullException("options");
			}

			if (rabbit == null)
			{
				throw new ArgumentNullException("rabbit");
			}

			this._topology = rabbit;

			_log.DebugFormat("Starting {0} EngineResponseDispatcher consumer thread(s)", options.ResponseDispatchersCount);
			for (int i = 0; i < options.ResponseDispatchersCount; i++)
			{
				Task.Factory.StartNew(() => ConsumeSendingResponsesToScheduler(), TaskCreationOptions.LongRunning);
			}
		}

		/// <summary>
		/// Adds the IContentResponse to the queue containing pending responses to be sent
		/// </summary>
		public void SendResponse(IContentResponse response)
		{
			_responsesToSend.Add(response);
		}

		private void ConsumeSendingResponsesToScheduler()
		{
			_log.DebugFormat("EngineResponseDispatcher consumer thread started");

			// Blocks until a response is queued; the loop ends only after Dispose has been called
			// and the queue is empty.
			foreach (var responseToSend in _responsesToSend.GetConsumingEnumerable())
			{
				// An exception from sending is logged and this consumer goes on with the next response.
				try
				{
					_topology.SendResponseToScheduler(new Message<IContentResponse>(responseToSend));
				}
				catch (Exception ex)
				{
					_log.ErrorFormat("EngineResponseDispatcher failed to send response: {0}", ex);
				}
			}

			_log.DebugFormat("EngineResponseDispatcher consumer thread exited");
		}

		public void Dispose()
		{
			// Stops new additions, so SendResponse throws InvalidOperationException afterwards;
			// queued responses are still sent.
			_responsesToSend.CompleteAdding();
		}
	}
}
