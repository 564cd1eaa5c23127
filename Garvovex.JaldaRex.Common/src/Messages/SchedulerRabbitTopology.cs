/*
 * Sends on-demand previews, on-demand aborts and plan-monitor requests to the scheduler through
 * direct exchanges. Every send or register call first declares its exchange, queue and binding
 * again. That step stores the exchange in a field that the following publish reads, so the prepare
 * call must come first. Previews and aborts share one exchange and are told apart by routing key,
 * which equals the queue name. Plan-monitor requests expire after 8 seconds and are read one at a
 * time through GetPlanMonitorMessage rather than through a consumer.
 */
using System;
using EasyNetQ;
using EasyNetQ.Topology;
using Garvovex.JaldaRex.Common.Model;
using Garvovex.Printing;

namespace Garvovex.JaldaRex.Common.Messages
{

    public class SchedulerRabbitTopology : RabbitTopologyBase, ISchedulerRabbitTopology
    {
        /// <summary>
        /// Both on-demand prepare methods assign this field from the same exchange name,
        /// OnDemandRequestExchange.
        /// </summary>
        private IExchange _ondemandRequestExchange;
        private IExchange _planMonitorRequestExchange;

        public SchedulerRabbitTopology(IAdvancedBus bus) : base(bus)
        {
        }
        
        private IQueue PrepareOnDemandRequestQueue()
        {
            _ondemandRequestExchange = _bus.ExchangeDeclare(OnDemandRequestExchange, "direct");
            var queue = _bus.QueueDeclare(OnDemandRequestQueue, maxPriority: MaxPriority);
            // The binding key is the queue name, and SendRequestToScheduler publishes with that
            // same name as routing key; the two must match for delivery.
            _bus.Bind(_ondemandRequestExchange, queue, OnDemandRequestQueue);
            return queue;
        }
        
        private IQueue PreparePlanMonitorRequestQueue()
        {
            _planMonitorRequestExchange = _bus.ExchangeDeclare(PlanMonitorRequestExchange, "direct");
            var queue = _bus.QueueDeclare(PlanMonitorRequestQueue, maxPriority: MaxPriority);
            _bus.Bind(_planMonitorRequestExchange, queue, PlanMonitorRequestQueue);
            return queue;
        }

        private IQueue PrepareOnDemandAbortQueue()
        {
            _ondemandRequestExchange = _bus.ExchangeDeclare(OnDemandRequestExchange, "direct");
            var queue = _bus.QueueDeclare(OnDemandAbortQueue, maxPriority: MaxPriority);
            _bus.Bind(_ondemandRequestExchange, queue, OnDemandAbortQueue);
            return queue;
        }

        public IDisposable RegisterSchedulerForOnDemandRequests(Action<IMessage<OnDemandPreviewRequest>, MessageReceivedInfo> requestsProcessor)
        {
            var queue = PrepareOnDemandRequestQueue();
            return _bus.Consume(queue, requestsProcessor);
        }

        public IDisposable RegisterSchedulerForOnDemandAbort(Action<IMessage<OnDemandRequestAbort>, MessageReceivedInfo> requestsProcessor)
        {
            var queue = PrepareOnDemandAbortQueue();
            return _bus.Consume(queue, requestsProcessor);
        }
        
        public void SendRequestToScheduler(OnDemandPreviewRequest request)
        {
            var message = new Message<OnDemandPreviewRequest>(request);
            PrepareOnDemandRequestQueue();
            // Convert.ToByte throws for a priority outside 0–255, and then nothing is published.
            message.Properties.Priority = Convert.ToByte(message.Body.Priority);

            _bus.Publish(_ondemandRequestExchange, OnDemandRequestQueue, true, message);
        }
        
        public void SendRequestToScheduler(PlanMonitorRequest request)
        {
            var message = new Message<PlanMonitorRequest>(request);
            PreparePlanMonitorRequestQueue();
            message.Properties.Priority = Convert.ToByte(message.Body.Priority);
            var expirationInMilliseconds = 8000;
            // 8000 ms: a plan-monitor request left unread for 8 seconds expires in the queue.
            message.Properties.Expiration = expirationInMilliseconds.ToString();

            _bus.Publish(_planMonitorRequestExchange, PlanMonitorRequestQueue, true, message);
        }

        public void SendRequestToScheduler(OnDemandRequestAbort request)
        {
            var message = new Message<OnDemandRequestAbort>(request);
            PrepareOnDemandAbortQueue();
            // The abort's Priority comes from its base request type, since OnDemandRequestAbort
            // sets none itself.
            message.Properties.Priority = Convert.ToByte(message.Body.Priority);

            _bus.Publish(_ondemandRequestExchange, OnDemandAbortQueue, true, message);
        }
        
        /// <summary>
        /// Takes at most one message per call. It throws both when the queue is empty and when the
        /// body is not a PlanMonitorRequest, so callers must catch to treat an empty queue as
        /// normal.
        /// </summary>
        public PlanMonitorMessage GetPlanMonitorMessage()
        {
            var queue = PreparePlanMonitorRequestQueue();
            var rabbitMessage = _bus.Get(queue);

            var serializationStrategy = _bus.Container.Resolve<IMessageSerializationStrategy>();
            if (rabbitMessage != null)
            {
                var message = serializationStrategy.DeserializeMessage(rabbitMessage.Properties, rabbitMessage.Body);
                if (message.GetBody() is PlanMonitorRequest request)
                {
                    return request.PlanMonitorMessage;
                }
                throw new Exception("Unable to parse message");
            }
            
            throw new Exception("No message in queue");
        }
    }
}
