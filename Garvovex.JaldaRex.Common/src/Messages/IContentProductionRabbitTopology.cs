/*
 * Report production messaging over EasyNetQ: engines register to receive report requests and the
 * scheduler registers for responses, each registration handing back an IDisposable, with a send
 * method for each direction.
 */
using EasyNetQ;
using System;

namespace Garvovex.JaldaRex.Common.Messages
{
    public interface IContentProductionRabbitTopology
    {
        IDisposable RegisterEngineForReportRequests(Action<IMessage<ReportProductionRequestMessage>, MessageReceivedInfo> reportRequestsProcessor);
        IDisposable RegisterSchedulerForReportResponses(Action<IMessage<ReportProductionResponseMessage>, MessageReceivedInfo> reportResponsesProcessor);
        void SendRequestToEngines(IMessage<ReportProductionRequestMessage> message);
        void SendResponseToScheduler(IMessage<ReportProductionResponseMessage> message);
    }
}
