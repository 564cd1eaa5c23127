/*
 * Handles RabbitMQ maintenance for the scheduler. It purges the application's queues through the
 * HTTP management API, discards the queued messages of a single execution through the topology
 * service, and logs whatever lands in the default error queue. The management client is built once
 * in the constructor. If that fails, the client stays null and both purge methods warn and return,
 * while the error listener uses only the bus and still works.
 */
using EasyNetQ;
using EasyNetQ.Management.Client;
using NPLogging;
using Garvovex.JaldaRex.Common.Messages;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Service;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Garvovex.JaldaRex.Scheduler
{
    public class RabbitManagementUtils
    {
        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(RabbitManagementUtils));
        private IAdvancedBus _bus;

        private IManagementClient managementClient;
        private IContentResolutionRabbitTopology _rabbitTopology;
        private IExecutionConnectionStringsMapperService _mapperService;
        private Options _options;

        public RabbitManagementUtils(IAdvancedBus bus, Options options, IContentResolutionRabbitTopology rabbitTopology, IExecutionConnectionStringsMapperService mapper)
        {
            try
            {
                // Connects to the management API on port 15672 of the configured host with a
                // three-second timeout. On failure, only the exception type is logged.
                managementClient = new ManagementClient($"http://{options.RabbitHost}",
                                                        options.RabbitUsername,
                                                        options.RabbitPassword,
                                                        (ushort)15672,
                                                        TimeSpan.FromSeconds(3),
                                                        null,
                                                        false,
                                                        null);
            }
            catch (Exception e)
            {
                _log.ErrorFormat("Cannot connect to RabbitMQ message broker to purge queues: {0}", e.GetType());
            }

            _bus = bus;
            _options = options;
            _rabbitTopology = rabbitTopology;
            _mapperService = mapper;
        }

        public void PurgeAllQueues()
        {
            if (managementClient == null)
            {
                _log.Warn("Cannot purge queues. RabbitMQ connection was not established. Check previous logs for details");
                return;
            }

            // Listing the queues sits outside the try, so a failure here propagates to the caller.
            // Errors for a single queue are caught and the loop moves on.
            var queues = managementClient.GetQueues(_options.RabbitVirtualHost).ToList();
            foreach (var queue in queues)
            {
                try
                {
                    //Only purge queues created by our application to avoid affecting other application requests
                    if (!queue.Name.StartsWith("CNR-"))
                        continue;

                    // A queue that cannot be purged is logged at debug level only and skipped.
                    try
                    {
                        managementClient.Purge(queue);
                    }
                    catch (Exception ex)
                    {
                        _log.DebugFormat("Cannot purge queue {0}: {1}", queue.Name, ex.Message);
                    }
                }
                catch (Exception e)
                {
                    _log.WarnFormat("Error getting queues to purge: {0}", e.Message);
                }
            }
        }

        public void PurgeAllRequests(Guid executionId)
        {
            if (managementClient == null)
            {
                _log.Warn("Cannot purge queues. RabbitMQ connection was not established. Check previous logs for details");
                return;
            }

            // Each connection name mapped to the execution gets its own long-running task that
            // purges that execution's messages. Failures are logged per connection as warnings.
            var connectionNames = _mapperService.Get(executionId);
            foreach (var s in connectionNames)
            {
                // A fresh local per iteration, so each lambda captures its own connection name.
                var connection = s;
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    try
                    {
                        _rabbitTopology.PurgeQueueAbortAllMessages(executionId, connection);
                    }
                    catch (Exception e)
                    {
                        _log.Warn(e.GetErrorMessage("Error purging queue " + connection));
                    }
                    
                }, TaskCreationOptions.LongRunning);
            }
            
            // The mapping is deleted right after the purge tasks are started, without waiting for
            // them to finish.
            _mapperService.Delete(executionId);
        }

        /// <summary>
        /// Declares the default error queue and logs each error message's time, exception, message
        /// and routing key. Disposing the returned handle stops consuming.
        /// </summary>
        public IDisposable AddDefaultErrorListener()
        {
            var errorQueue = _bus.QueueDeclare("EasyNetQ_Default_Error_Queue", false, true, false, false);
            IDisposable consume = _bus
                .Consume<EasyNetQ.SystemMessages.Error>(errorQueue, (msg, info) =>
                {
                    var error = msg.Body;
                    _log.ErrorFormat("*** ERROR MESSAGE IN DEFAULT ERROR QUEUE ****");
                    _log.ErrorFormat("error.DateTime = {0}", error.DateTime);
                    _log.ErrorFormat("error.Exception = {0}", error.Exception);
                    _log.ErrorFormat("error.Message = {0}", error.Message);
                    _log.ErrorFormat("error.RoutingKey = {0}", error.RoutingKey);
                });

            return consume;
        }
    }
}
