/*
 * Carries scheduler, engine and content-node traffic over EasyNetQ's advanced bus. Each send or
 * register method gets its exchange and queue from InternalPrepareQueue in the base class, then
 * either attaches a consumer or publishes. Publishing makes up to three attempts with growing
 * pauses. Responses to the scheduler that still fail after three attempts go into an in-memory
 * buffer. A loop started by the constructor re-sends that buffer every 90 seconds until Dispose
 * cancels its token. The two purge methods hold a shared lock while they drain a connection's
 * request queue. They answer drained requests with failure responses, and an abort re-publishes
 * the requests that belong to other executions.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using EasyNetQ;
using EasyNetQ.Topology;
using Garvovex.JaldaRex.Common.Model;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.Printing;
using QueueAttribute = EasyNetQ.QueueAttribute;

namespace Garvovex.JaldaRex.Common.Messages
{
    /// <summary>
    /// EasyNetQ reads this attribute to name the queue and exchange for this message type.
    /// </summary>
    [Queue("NotifyTriggerChanges_Queue", ExchangeName = "NotifyTriggerChanges_Exchange")]
    public class NotifyTriggerChangesMessage : SchedulerInboundMessage
    {
        public Guid TaskId { get; set; }
    }

    public class ContentResolutionRabbitTopology : RabbitTopologyBase, IContentResolutionRabbitTopology, IDisposable
    {
        private const int PublishRetryAttempts = 3;

        /// <summary>
        /// RabbitMQ takes per-message expiration as a string of milliseconds: 24 h = 86,400,000,
        /// stored here as "86400000".
        /// </summary>
        private readonly string _defaultExpirationInMs = Convert.ToInt64(TimeSpan.FromHours(24).TotalMilliseconds).ToString();
        /// <summary>
        /// Holds the bodies of responses that failed every publish attempt. RequeueLostMessagesLoop
        /// drains it, and SendResponseToScheduler can add them back if they fail again.
        /// </summary>
        private readonly ConcurrentQueue<IContentResponse> _lostResponses = new ConcurrentQueue<IContentResponse>();
        private readonly CancellationTokenSource _tokenSource = new CancellationTokenSource();
        /// <summary>
        /// Only the two purge methods take this lock, so two drains of request queues never run at
        /// the same time.
        /// </summary>
        private readonly object _requeueLock = new object();

        public ContentResolutionRabbitTopology(IAdvancedBus bus)
            : base(bus)
        {
            Log = NPLogManager.GetLogger(typeof(ContentResolutionRabbitTopology));

            // The first pass finds the buffer empty and only schedules the next pass, 90 seconds
            // later.
            RequeueLostMessagesLoop();
        }

        public void Dispose()
        {
            // Cancelling stops the pending 90-second delay and prevents its continuation from
            // running, which ends the re-send chain.
            _tokenSource.Cancel();
            _tokenSource.Dispose();
        }

        #region Engine Command Components

        private IQueue PrepareEngineCommandQueue(Guid engineId, out IExchange engineExchange)
        {
            string routingKey;
            // The engine id in "N" format (32 hex digits, no hyphens) is the key here.
            // SendAllocationMappingsToEngine publishes with the same key, so the two must stay in
            // the same format.
            return InternalPrepareQueue(EngineExchange, engineId.ToString("N"), false, false, null, out engineExchange, out routingKey);
        }

        private IQueue PrepareEngineStatusQueue(out IExchange engineExchange)
        {
            string routingKey;
            return InternalPrepareQueue(EngineExchange, EngineStatusMessageQueueBindingKey, false, true, null, out engineExchange, out routingKey);
        }

        /// <summary>
        /// Each engine consumes from its own queue. Disposing the returned handle stops that
        /// consumer.
        /// </summary>
        public IDisposable RegisterEngineForAllocationMappings(Guid engineId, Action<IMessage<EngineAllocationMapMessage>, MessageReceivedInfo> allocationMapMessageProcessor)
        {
            IExchange engineExchange;
            var queue = PrepareEngineCommandQueue(engineId, out engineExchange);

            return _bus.Consume(queue, allocationMapMessageProcessor);
        }

        public void SendAllocationMappingsToEngine(IMessage<EngineAllocationMapMessage> allocationMapMsg, int timeoutMillis = 5000)
        {
            var engineId = allocationMapMsg.Body.EngineId;
            var routingKey = engineId.ToString("N");

            IExchange engineExchange;
            // Called only for the exchange it outputs; the returned queue is not used on the send
            // path.
            PrepareEngineCommandQueue(engineId, out engineExchange);
            // The expiration applies per message: with the default of 5000, a mapping not consumed
            // within 5 s expires in the queue.
            allocationMapMsg.Properties.Expiration = timeoutMillis.ToString();

            // Pauses grow with the attempt number: attempt 0 fails and sleeps 50 ms, attempt 1
            // fails and sleeps 100 ms, attempt 2 fails and the exception is logged and rethrown.
            // That blocks the caller for about 150 ms in total.
            for (var retryAttempts = 0; retryAttempts < PublishRetryAttempts; retryAttempts++)
            {
                try
                {
                    // The third argument is EasyNetQ's mandatory flag, which asks the broker to
                    // return the message if no queue matches the routing key.
                    _bus.Publish(engineExchange, routingKey, true, allocationMapMsg);
                    break;
                }
                catch (Exception ex)
                {
                    if (retryAttempts < PublishRetryAttempts - 1)
                    {
                        Thread.Sleep(50 * (retryAttempts + 1));
                    }
                    else
                    {
                        var message = $"Failed {PublishRetryAttempts} times to send allocation mappings to the engine {engineId}";
                        Log.Error(ex.GetErrorMessage(message));
                        throw;
                    }
                }
            }
        }

        public IDisposable RegisterSchedulerForAllocationStatus(Action<IMessage<EngineAllocationStatusMessage>, MessageReceivedInfo> allocationStatusMessageProcessor)
        {
            IExchange engineExchange;
            var queue = PrepareEngineStatusQueue(out engineExchange);

            // Every engine publishes status under the single binding key
            // EngineStatusMessageQueueBindingKey, so one consumer here receives status for all
            // engines.
            return _bus.Consume(queue, allocationStatusMessageProcessor);
        }

        public void SendAllocationStatusToScheduler(IMessage<EngineAllocationStatusMessage> statusMsg)
        {
            IExchange engineExchange;
            PrepareEngineStatusQueue(out engineExchange);

            for (var retryAttempts = 0; retryAttempts < PublishRetryAttempts; retryAttempts++)
            {
                try
                {
                    _bus.Publish(engineExchange, EngineStatusMessageQueueBindingKey, true, statusMsg);
                    break;
                }
                catch (Exception ex)
                {
                    if (retryAttempts < PublishRetryAttempts - 1)
                    {
                        Thread.Sleep(50 * (retryAttempts + 1));
                    }
                    else
                    {
                        var message = $"Failed {PublishRetryAttempts} times to send allocation status to scheduler for engine {statusMsg.Body.EngineId}";
                        Log.Error(ex.GetErrorMessage(message));
                        throw;
                    }
                }
            }
        }

        #endregion Engine Command Components

        #region Engine Request and Response Resolution to/from Content Nodes

        private IQueue PrepareConnectionQueue(string connectionString, out IExchange connectionRequestExchange, out string routingKey)
        {
            // The connection string selects the routing key, which comes back through the out
            // parameter. Senders must publish with that returned key rather than the raw string.
            return InternalPrepareQueue(ContentNodeRequestExchange, connectionString, true, false, MaxPriority, out connectionRequestExchange, out routingKey);
        }

        private IQueue PrepareResponsesQueue(out IExchange responsesExchange)
        {
            string routingKey;
            return InternalPrepareQueue(ContentNodeResponseExchange, ContentNodeResponseQueueBindingKey, false, true, MaxPriority, out responsesExchange, out routingKey);
        }

        public IDisposable RegisterConnectionForRequests(string connectionString, Action<IMessage<IContentRequest>, MessageReceivedInfo> contentNodeRequestProcessor)
        {
            string routingKey;
            IExchange connectionRequestExchange;
            var queue = PrepareConnectionQueue(connectionString, out connectionRequestExchange, out routingKey);

            return _bus.Consume(queue, contentNodeRequestProcessor);
        }

        public void SendRequestToEngine(IMessage<IContentRequest> request)
        {
            var connectionString = request.Body.ConnectionString;

            string routingKey;
            IExchange connectionRequestExchange;
            PrepareConnectionQueue(connectionString, out connectionRequestExchange, out routingKey);

            // Priority is copied from the body into the AMQP header; Convert.ToByte throws for a
            // value outside 0–255 before any publish is tried.
            request.Properties.Priority = Convert.ToByte(request.Body.Priority);

            if (request.Body.AbsoluteTimeout != null)
            {
                // For example, an AbsoluteTimeout 30 s ahead gives about 30000 ms. A timeout now
                // or in the past gives 0 or less and falls to the 24-hour default.
                var expirationInMilliseconds = request.Body.AbsoluteTimeout.Value.Subtract(DateTime.UtcNow).TotalMilliseconds;
                if (expirationInMilliseconds > 0)
                {
                    // Convert.ToInt64 rounds to the nearest whole number, so 1500.6 ms becomes
                    // "1501".
                    request.Properties.Expiration = Convert.ToInt64(expirationInMilliseconds).ToString();
                }
                else
                {
                    if (Log.IsDebugEnabled)
                    {
                        Log.DebugFormat("Content request with id {0} has a negative timeout. Setting rabbit message expiration to 24 hours.", request.Body.RequestId, request.Body.LoggingContext());
                    }
                    request.Properties.Expiration = _defaultExpirationInMs;
                }
            }
            else
            {
                if (Log.IsDebugEnabled)
                {
                    Log.DebugFormat("Content request with id {0} doesn't have a timeout. Setting rabbit message expiration to 24 hours.", request.Body.RequestId, request.Body.LoggingContext());
                }
                request.Properties.Expiration = _defaultExpirationInMs;
            }

            // Same three-attempt pattern as the engine sends: 50 ms and 100 ms pauses, then log
            // and rethrow.
            for (var retryAttempts = 0; retryAttempts < PublishRetryAttempts; retryAttempts++)
            {
                try
                {
                    _bus.Publish(connectionRequestExchange, routingKey, true, request);
                    break;
                }
                catch (Exception e)
                {
                    if (retryAttempts < PublishRetryAttempts - 1)
                    {
                        Thread.Sleep(50 * (retryAttempts + 1));
                    }
                    else
                    {
                        var message = $"Failed {PublishRetryAttempts} times to send request {request.Body.RequestId} to engine";
                        Log.Error(e.GetErrorMessage(message));
                        throw;
                    }
                }
            }
        }

        public IDisposable RegisterSchedulerForResponses(Action<IMessage<IContentResponse>, MessageReceivedInfo> contentNodeResponseProcessor)
        {
            IExchange responsesExchange;
            var queue = PrepareResponsesQueue(out responsesExchange);

            return _bus.Consume(queue, contentNodeResponseProcessor);
        }

        /// <summary>
        /// Fetches messages one at a time until Get returns null. Each content request is answered
        /// with a non-retryable failure response, so its sender learns the connection failed
        /// instead of waiting.
        /// </summary>
        public void PurgeConnectionQueueFailMessages(string connectionString)
        {
            string routingKey;
            IExchange requestExchange;
            IExchange responseExchage;
            IQueue requestQueue;
            IBasicGetResult rabbitMessage;
            IMessageSerializationStrategy messageSerializationStrategy;
            IMessage message;
            IContentRequest contentRequest;
            IContentNodeRequest contentNodeRequest;
            FailureContentNodeResponse errorNodeResponse;
            FailureContentResponse errorResponse;

            lock (_requeueLock)
            {
                requestQueue = PrepareConnectionQueue(connectionString, out requestExchange, out routingKey);
                PrepareResponsesQueue(out responseExchage);

                rabbitMessage = _bus.Get(requestQueue);
             
                // The raw properties and body from Get must be turned back into a typed message by
                // the bus's own serialization strategy before the request can be inspected.
                messageSerializationStrategy = _bus.Container.Resolve<IMessageSerializationStrategy>();

                while (rabbitMessage != null)
                {
                    message = messageSerializationStrategy.DeserializeMessage(rabbitMessage.Properties, rabbitMessage.Body);
                    contentRequest = message.GetBody() as IContentRequest;

                    // A message whose body is not a content request is neither answered nor
                    // republished.
                    if (contentRequest == null)
                    {
                        rabbitMessage = _bus.Get(requestQueue);
                        continue;
                    }

                    contentNodeRequest = contentRequest as IContentNodeRequest;

                    // Node requests get the node-specific failure type, carrying the node request
                    // so its connection id is kept.
                    if (contentNodeRequest != null)
                    {
                        Log.Warn($"Purging content node request {contentNodeRequest.RequestId} since connection {connectionString} reached error status", contentRequest.LoggingContext());
                        errorNodeResponse = new FailureContentNodeResponse(contentNodeRequest, new Exception("JaldaRex Engine failed to open document"))
                        {
                            ShouldRetry = false,
                            ConnectionId = contentNodeRequest.ConnectionId,
                            ConnectionString = contentRequest.ConnectionString
                        };
                        // After three failed attempts SendResponseToScheduler buffers the response
                        // instead of throwing, so the drain carries on.
                        SendResponseToScheduler(new Message<IContentResponse>(errorNodeResponse));
                    }
                    else
                    {
                        Log.Warn($"Purging content request {contentRequest.RequestId} since connection {connectionString} reached error status", contentRequest.LoggingContext());
                        errorResponse = new FailureContentResponse(contentRequest, new Exception("JaldaRex Engine failed to open document"))
                        {
                            ShouldRetry = false,
                            ConnectionId = contentRequest.ConnectionId,
                            ConnectionString = contentRequest.ConnectionString
                        };
                        SendResponseToScheduler(new Message<IContentResponse>(errorResponse));
                    }

                    rabbitMessage = _bus.Get(requestQueue);
                }
            }
        }

        /// <summary>
        /// Drains the connection queue. Requests of the given execution are answered with an
        /// "aborted" failure. Requests of other executions are collected and published again once
        /// the queue is empty.
        /// </summary>
        public void PurgeQueueAbortAllMessages(Guid executionId, string connectionString)
        {
            string routingKey;
            IExchange requestExchange;
            IQueue requestQueue;

            lock (_requeueLock)
            {
                requestQueue = PrepareConnectionQueue(connectionString, out requestExchange, out routingKey);

                var rabbitMessage = _bus.Get(requestQueue);

                var messageSerializationStrategy = _bus.Container.Resolve<IMessageSerializationStrategy>();

                // The requests are held back until the drain ends. Republishing them inside the
                // loop would let Get fetch them again and the loop might never reach an empty
                // queue.
                var requestsToRequeue = new List<IContentRequest>();
                while (rabbitMessage != null)
                {
                    try
                    {
                        var message = messageSerializationStrategy.DeserializeMessage(rabbitMessage.Properties, rabbitMessage.Body);
                        var contentRequest = message.GetBody() as IContentRequest;

                        if (contentRequest == null)
                        {
                            Log.ErrorFormat("Queue purge is collecting messages from queue {0} that does not contain content requests but {1}", connectionString, message.GetBody().ToString());
                            rabbitMessage = _bus.Get(requestQueue);
                            continue;
                        }

                        if (contentRequest.ExecutionId != executionId)
                        {
                            requestsToRequeue.Add(contentRequest);
                            rabbitMessage = _bus.Get(requestQueue);
                            continue;
                        }

                        var contentNodeRequest = contentRequest as IContentNodeRequest;

                        if (contentNodeRequest != null)
                        {
                            var errorNodeResponse = new FailureContentNodeResponse(contentNodeRequest, new Exception("Task execution has been aborted"))
                            {
                                ShouldRetry = false,
                                ConnectionId = contentNodeRequest.ConnectionId,
                                ConnectionString = contentRequest.ConnectionString,
                            };

                            SendResponseToScheduler(new Message<IContentResponse>(errorNodeResponse));
                        }
                        else
                        {
                            var errorResponse = new FailureContentResponse(contentRequest, new Exception("Task execution has been aborted"))
                            {
                                ShouldRetry = false,
                                ConnectionId = contentRequest.ConnectionId,
                                ConnectionString = contentRequest.ConnectionString
                            };

                            SendResponseToScheduler(new Message<IContentResponse>(errorResponse));
                        }

                        rabbitMessage = _bus.Get(requestQueue);
                    }
                    catch (Exception ex)
                    {
                        Log.Info(ex.GetErrorMessage("Error while requesting message to purge from queue"));
                        rabbitMessage = _bus.Get(requestQueue);
                    }
                }

                // Each request is wrapped in a new message, so SendRequestToEngine recomputes
                // priority and expiration from the body. A request whose AbsoluteTimeout has
                // passed by now gets the 24-hour default.
                foreach (var requestToRequeue in requestsToRequeue)
                {
                    try
                    {
                        SendRequestToEngine(new Message<IContentRequest>(requestToRequeue));
                    }
                    catch (Exception ex)
                    {
                        Log.WarnFormat("Cannot requeue request from queue {0}: {1}", connectionString, ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the other senders, the last failed attempt does not throw: the body is buffered
        /// for RequeueLostMessagesLoop and the caller continues.
        /// </summary>
        public void SendResponseToScheduler(IMessage<IContentResponse> response)
        {
            IExchange responsesExchange;
            PrepareResponsesQueue(out responsesExchange);

            response.Properties.Priority = Convert.ToByte(response.Body.Priority);

            for (var retryAttempts = 0; retryAttempts < PublishRetryAttempts; retryAttempts++)
            {
                try
                {
                    _bus.Publish(responsesExchange, ContentNodeResponseQueueBindingKey, true, response);
                    break;
                }
                catch (Exception e)
                {
                    if (retryAttempts < PublishRetryAttempts - 1)
                    {
                        Thread.Sleep(50 * (retryAttempts + 1));
                    }
                    else
                    {
                        var message = $"Failed {PublishRetryAttempts} times to send response to scheduler for request " +
                                      $"{response.Body.RequestId} of connection {response.Body.ConnectionString}. Request will be buffered";
                        Log.Warn(e.GetErrorMessage(message));
						// Only the body is kept; the loop wraps it in a new message, so the
						// original message properties are not preserved.
						_lostResponses.Enqueue(response.Body);
                    }
                }
            }
        }

        /// <summary>
        /// Counting the buffer first bounds each pass. A response that fails again is put back at
        /// the end and waits for the next pass instead of keeping this loop running.
        /// </summary>
        private void RequeueLostMessagesLoop()
        {
            var tempCount = _lostResponses.Count;
            for (var i = 0; i < tempCount; i++)
            {
                try
                {
                    // While the bus is disconnected nothing is dequeued, so the responses stay
                    // buffered for a later pass.
                    if (_bus.IsConnected && _lostResponses.TryDequeue(out var tempResponse))
                    {
                        SendResponseToScheduler(new Message<IContentResponse>(tempResponse));
                    }
                }
                catch (Exception ex)
                {
                    // Any exception ends this pass early; the next pass is still scheduled below.
                    Log.Debug(ex.GetErrorMessage("Error requeuing content responses"));
                    break;
                }
            }

            // The continuation runs however the delay ends, except when the token is cancelled,
            // which stops the chain. Each pass schedules the next, so passes run about 90 seconds
            // apart.
            System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(90), _tokenSource.Token).ContinueWith(t => RequeueLostMessagesLoop(), _tokenSource.Token);
        }

        #endregion Engine Request and Response Resolution to/from Content Nodes
    }
}
