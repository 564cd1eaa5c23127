/*
 * Sets up and uses two RabbitMQ exchange/queue pairs over EasyNetQ's advanced bus: one carries
 * report production requests to engines, the other carries responses back to the scheduler. Every
 * register or send call first prepares its exchange and queue through the base class, then
 * consumes from or publishes to them. A response whose publish throws is logged and its body kept
 * in a concurrent queue. The constructor starts a self-rescheduling loop that retries those bodies
 * every 90 seconds while the bus is connected. Dispose cancels the token that keeps this loop
 * alive.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using EasyNetQ;
using EasyNetQ.Topology;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.Printing;

namespace Garvovex.JaldaRex.Common.Messages
{
    public class ContentProductionRabbitTopology : RabbitTopologyBase, IContentProductionRabbitTopology, IDisposable
    {
        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(ContentProductionRabbitTopology));
        /// <summary>
        /// Holds only message bodies; properties such as priority are rebuilt from the body when a
        /// retry goes through SendResponseToScheduler.
        /// </summary>
        private readonly ConcurrentQueue<ReportProductionResponseMessage> _lostResponses = new ConcurrentQueue<ReportProductionResponseMessage>();
        private readonly CancellationTokenSource _tokenSource = new CancellationTokenSource();

        public ContentProductionRabbitTopology(IAdvancedBus bus)
            : base(bus)
        {
            Log = NPLogManager.GetLogger(typeof(ContentProductionRabbitTopology));

            // The first pass runs synchronously on the constructing thread; the queue is empty
            // then, so it only schedules the next pass.
            RequeueLostMessagesLoop();
        }

        public void Dispose()
        {
            // Cancelling ends the pending delay; the OnlyOnCanceled continuation in
            // RequeueLostMessagesLoop then disposes the token source.
            _tokenSource.Cancel();
        }

        private IQueue PrepareRequestsQueue(out IExchange requestExchange)
        {
            string dummy;
            // The extra name returned through the last out parameter is discarded; callers need
            // only the queue and the exchange.
            return InternalPrepareQueue(ReportProductionRequestsExchange, ReportProductionRequestsQueue, false, true, MaxPriority,
                out requestExchange, out dummy);
        }

        private IQueue PrepareResponsesQueue(out IExchange responseExchange)
        {
            string dummy;
            return InternalPrepareQueue(ReportProductionResponseExchange, ReportProductionResponseQueue, false, true, MaxPriority,
                out responseExchange, out dummy);
        }

        public IDisposable RegisterEngineForReportRequests(
            Action<IMessage<ReportProductionRequestMessage>, MessageReceivedInfo> reportRequestsProcessor)
        {
            IExchange _;
            IQueue requestsQueue = PrepareRequestsQueue(out _);

            // The returned handle is the consumer; disposing it stops delivery to the processor.
            return _bus.Consume(requestsQueue, reportRequestsProcessor);
        }

        public IDisposable RegisterSchedulerForReportResponses(
            Action<IMessage<ReportProductionResponseMessage>, MessageReceivedInfo> reportResponsesProcessor)
        {
            IExchange _;
            IQueue responsesQueue = PrepareResponsesQueue(out _);

            return _bus.Consume(responsesQueue, reportResponsesProcessor);
        }

        public void SendRequestToEngines(IMessage<ReportProductionRequestMessage> message)
        {
            IExchange requestExchange;
            PrepareRequestsQueue(out requestExchange);
            // Convert.ToByte throws OverflowException for priorities outside 0..255, so the
            // publish never happens.
            message.Properties.Priority = Convert.ToByte(message.Body.ReportRequest.Priority);
            // The queue name doubles as the routing key, and the publish is flagged mandatory.
            _bus.Publish(requestExchange, ReportProductionRequestsQueue, true, message);
        }

        public void SendResponseToScheduler(IMessage<ReportProductionResponseMessage> message)
        {
            try
            {
                IExchange responseExchange;
                PrepareResponsesQueue(out responseExchange);
                // In an unchecked context this cast wraps instead of throwing, e.g. a priority of
                // 256 becomes 0.
                message.Properties.Priority = (byte)message.Body.Response.Priority;
                _bus.Publish(responseExchange, ReportProductionResponseQueue, true, message);
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("** Error sending composed report to scheduler: {0}. Task execution will probably be stuck running. **", ex.Message);

                // A failed send does not propagate; the caller returns normally and the retry loop
                // picks the body up later.
                _lostResponses.Enqueue(message.Body);
            }
        }

        private void RequeueLostMessagesLoop()
        {
            // Counting once bounds the pass, so bodies re-enqueued by failing retries wait for the
            // next pass. Example: 3 lost responses that all fail again give 3 iterations, and 3
            // remain queued.
            var remaining = _lostResponses.Count;
            for (var i = 0; i < remaining; i++)
            {
                try
                {
                    ReportProductionResponseMessage response;
                    // While disconnected, each iteration does nothing and the bodies stay queued
                    // for the next pass.
                    if (_bus.IsConnected && _lostResponses.TryDequeue(out response))
                    {
                        // Send failures are caught inside SendResponseToScheduler and the body is
                        // re-enqueued, so this catch only sees other exceptions.
                        SendResponseToScheduler(new Message<ReportProductionResponseMessage>(response));
                    }
                }
                catch (Exception ex)
                {
                    _log.DebugFormat("Error requeuing production responses: {0}, {1}", ex, ex.Message);
                    break;
                }
            }

            // Once the token is cancelled, the LongRunning continuation is cancelled instead of
            // running, which ends the loop and triggers disposal of the token source.
            System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(90), _tokenSource.Token)
                .ContinueWith(t => RequeueLostMessagesLoop(), _tokenSource.Token, TaskContinuationOptions.LongRunning, TaskScheduler.Current)
                .ContinueWith(t => _tokenSource.Dispose(), TaskContinuationOptions.OnlyOnCanceled);
        }
    }
}
