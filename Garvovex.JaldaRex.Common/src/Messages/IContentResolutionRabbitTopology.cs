/*
 * Content resolution messaging over EasyNetQ between scheduler and engines, covering allocation
 * mappings sent to one engine by id, allocation status returned to the scheduler, content requests
 * routed per connection string with responses flowing back, and purging of a connection's queue.
 * Every Register method takes a processor callback receiving the message and its
 * MessageReceivedInfo and returns an IDisposable, while the Send methods carry the matching
 * message types the other way.
 */
using EasyNetQ;
using Garvovex.Printing;
using System;

namespace Garvovex.JaldaRex.Common.Messages
{
    public interface IContentResolutionRabbitTopology
    {
        IDisposable RegisterEngineForAllocationMappings(Guid engineId, Action<IMessage<EngineAllocationMapMessage>, MessageReceivedInfo> allocationMapMessageProcessor);

        /// <summary>
        /// The timeout parameter defaults to 5000 when the caller omits it.
        /// </summary>
        void SendAllocationMappingsToEngine(IMessage<EngineAllocationMapMessage> allocationMapMsg, int timeoutMillis = 5000);

        IDisposable RegisterSchedulerForAllocationStatus(Action<IMessage<EngineAllocationStatusMessage>, MessageReceivedInfo> allocationStatusMessageProcessor);

        void SendAllocationStatusToScheduler(IMessage<EngineAllocationStatusMessage> statusMsg);

        IDisposable RegisterConnectionForRequests(string connectionString, Action<IMessage<IContentRequest>, MessageReceivedInfo> contentNodeRequestProcessor);

        void SendRequestToEngine(IMessage<IContentRequest> request);

        void SendResponseToScheduler(IMessage<IContentResponse> response);

        IDisposable RegisterSchedulerForResponses(Action<IMessage<IContentResponse>, MessageReceivedInfo> contentNodeResponseProcessor);

        void PurgeConnectionQueueFailMessages(string connectionString);

        void PurgeQueueAbortAllMessages(Guid executionId, string connectionString);
    }
}
