/*
 * Scheduler-side messaging: on-demand preview requests and aborts are received through registered
 * callbacks returning IDisposable, three overloads send requests to the scheduler, and
 * GetPlanMonitorMessage returns a plan monitor message.
 */
using EasyNetQ;
using System;

namespace Garvovex.JaldaRex.Common.Messages
{
    public interface ISchedulerRabbitTopology
    {
        IDisposable RegisterSchedulerForOnDemandRequests(Action<IMessage<OnDemandPreviewRequest>, MessageReceivedInfo> requestsProcessor);
        IDisposable RegisterSchedulerForOnDemandAbort(Action<IMessage<OnDemandRequestAbort>, MessageReceivedInfo> requestsProcessor);
        void SendRequestToScheduler(OnDemandPreviewRequest message);
        void SendRequestToScheduler(OnDemandRequestAbort message);
        void SendRequestToScheduler(PlanMonitorRequest message);
        PlanMonitorMessage GetPlanMonitorMessage();
    }
}
