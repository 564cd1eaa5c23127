/*
 * Inbound scheduler messages. The Queue attribute tells EasyNetQ which queue and exchange each
 * type uses. RescheduleMessage carries no data, while the abort names the execution to stop.
 */
using System;
using QueueAttribute = EasyNetQ.QueueAttribute;

namespace Garvovex.JaldaRex.Common.Messages
{
    public abstract class SchedulerInboundMessage
    {
        #region Constructors

        protected SchedulerInboundMessage()
        {
        }

        #endregion
    }

    [Queue("Reschedule_Queue", ExchangeName = "Reschedule_Exchange")]
    public class RescheduleMessage : SchedulerInboundMessage
    {
    }

    [Queue("AbortExecutionScheduler_Queue", ExchangeName = "AbortExecutionScheduler_Exchange")]
    public class AbortExecutionSchedulerMessage : SchedulerInboundMessage
    {
        public Guid ExecutionId { get; set; }
    }
}
