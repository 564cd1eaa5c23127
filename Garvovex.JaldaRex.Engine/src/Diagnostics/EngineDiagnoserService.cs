/*
 * Answers connection-string diagnosis requests that arrive on a diagnoser queue. The constructor
 * subscribes OnRequest to the queue, and Connect starts its consumer. For each request,
 * PerformDiagnosis appends step outcomes to one engine log and sends the whole log again as a
 * response after each step, so the requester sees progress. Any exception while parsing or running
 * the diagnoser is recorded as a parse failure. In every case a status message flagged as
 * diagnostic is then sent to the scheduler through the topology.
 */
using System;
using System.Linq;
using EasyNetQ;
using Garvovex.JaldaRex.Common.Messages;
using Garvovex.JaldaRex.Common.Queues;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Engine.Messaging;
using Garvovex.Printing;
using Outcome = Garvovex.Reporting.Engine.Messages.Diagnostics.DiagnoseResponseMessage.Outcome;

namespace Garvovex.JaldaRex.Engine.Diagnostics
{
    using global::Engine.Navigator;
    using Garvovex.Reporting.Engine.Messages.Diagnostics;

    using Step = Garvovex.Reporting.Engine.Messages.Diagnostics.DiagnoseStep;

    internal class EngineDiagnoserService : IEngineMessagingServer
    {
        private static readonly NPLog Log = NPLogManager.GetLogger(typeof(EngineDiagnoserService));

        /// <summary>
        /// Text placed in the scheduler status message: the error text when any logged step failed,
        /// the success text otherwise.
        /// </summary>
        public const string DiagnoseVerifyConnectionErrorMessage = "Connection Verification failed.";
        public const string DiagnoseVerifyConnectionSuccessMessage = "Connection Verification ok.";

        private readonly ConnectionStringDiagnoserQueue _connectionStringDiagnoserQueue;
        private readonly IHasEngineConfiguration _engineConfiguration;
        private readonly Func<string, ConnectionString> _connectionStringFactory;
        private readonly Func<string, IContentNavigator> _navigatorFactory;
        private readonly ConnectionStringDiagnoserFactory _connectionStringDiagnoserFactory;
        private readonly IContentResolutionRabbitTopology _topology;
        /// <summary>
        /// Read once in the constructor, so it throws if the configuration or its Engine is still
        /// null at that point.
        /// </summary>
        private readonly Guid _engineId;

        public EngineDiagnoserService(ConnectionStringDiagnoserQueue connectionStringDiagnoserQueue,
                                      IHasEngineConfiguration engineConfiguration,
                                      Func<string, ConnectionString> connectionStringFactory,
                                      Func<string, IContentNavigator> navigatorFactory,
                                      ConnectionStringDiagnoserFactory connectionStringDiagnoserFactory,
                                      IContentResolutionRabbitTopology topology)
        {
            _connectionStringDiagnoserQueue = connectionStringDiagnoserQueue;
            _engineConfiguration = engineConfiguration;
            _connectionStringFactory = connectionStringFactory;
            _navigatorFactory = navigatorFactory;
            _connectionStringDiagnoserFactory = connectionStringDiagnoserFactory;
            _topology = topology;
            _engineId = engineConfiguration.EngineConfiguration.Engine.EngineId;

            // Requests are handled from the moment Connect connects the queue consumer.
            _connectionStringDiagnoserQueue.OnRequest += OnRequest;
        }

        private void OnRequest(object sender, DiagnoseRequestMessage message)
        {
            // Each request gets a fresh log. The callback wraps it with the request id, the engine
            // id and the raw connection string into a response.
            PerformDiagnosis(message, new DiagnoseResponseMessage.EngineLog(), engineLog =>
            {
                SendResponse(message, engineLog);
            });
        }

        private void SendResponse(DiagnoseRequestMessage message, DiagnoseResponseMessage.EngineLog engineLog)
        {
            var response = new DiagnoseResponseMessage(message.RequestId, _engineId, message.ConnectionString, engineLog);

            _connectionStringDiagnoserQueue.SendResponse(response);
        }

        private void PerformDiagnosis(DiagnoseRequestMessage requestMessage,
                                      DiagnoseResponseMessage.EngineLog log,
                                      Action<DiagnoseResponseMessage.EngineLog> sendResponse)
        {
            // Receipt is acknowledged before any parsing, so even a request whose string cannot be
            // parsed gets at least one response.
            log.Add(Step.IncomingConnectionStringMessageReceived, new Outcome(true, null));
            sendResponse(log);

            ConnectionString connectionString = null;

            try
            {
                try
                {
                    // Both the string factory and the diagnoser factory may throw, and either case
                    // lands in the catch below.
                    connectionString = _connectionStringFactory(requestMessage.ConnectionString);
                    IConnectionStringDiagnoser connectionStringDiagnoser =
                        _connectionStringDiagnoserFactory(connectionString);

                    log.Add(Step.ParseConnectionString, new Outcome(true, null));
                    sendResponse(log);

                    // The diagnoser receives the same log and callback, so it can add its own
                    // steps and send its own responses. Exceptions it throws are also caught below
                    // and recorded under ParseConnectionString.
                    connectionStringDiagnoser.PerformDiagnosis(connectionString, requestMessage, log, sendResponse);
                }
                catch (Exception)
                {
                    log.Add(Step.ParseConnectionString, new Outcome(false, "Invalid ConnectionString"));
                    sendResponse(log);
                }
            }
            finally
            {
                // This runs after the try block whether or not it threw, so the PerformDiagnosis
                // step is logged as successful and one more response goes out.
                log.Add(Step.PerformDiagnosis, new Outcome(true, null));
                sendResponse(log);

                try
                {
                    string errorMessage = DiagnoseVerifyConnectionSuccessMessage;
                    var connStatus = EngineAllocationStatusMessage.ConnectionStatus.Ok;
                    // The log is enumerated as pairs whose Value carries Success. A single failed
                    // step, such as a failed parse, switches the status to ResourceDown and uses
                    // the error text.
                    bool hasSucceded = log.All(pair => pair.Value.Success);

                    if (!hasSucceded)
                    {
                        errorMessage = DiagnoseVerifyConnectionErrorMessage;
                        connStatus = EngineAllocationStatusMessage.ConnectionStatus.ResourceDown;
                    }

                    var newMessage = new EngineAllocationStatusMessage
                    {
                        EngineId = _engineId,
                        LastAllocationMapTimestamp = DateTime.UtcNow
                    };

                    // ConnectionId stays the empty Guid and IsDiagnosticMessage is set. The parsed
                    // string is used when parsing succeeded, and the raw request text when
                    // connectionString is still null.
                    newMessage.ConnectionAllocations.Add(new EngineAllocationStatusMessage.ConnectionAllocation
                    {
                        Status = connStatus,
                        ErrorMessage = errorMessage,
                        ConnectionId = default(Guid),
                        ConnectionString = connectionString?.ToString() ?? requestMessage.ConnectionString,
                        IsDiagnosticMessage = true
                    });

                    _topology.SendAllocationStatusToScheduler(new Message<EngineAllocationStatusMessage>(newMessage));
                }
                catch (Exception e)
                {
                    // Failures while building or sending the scheduler message are only logged and
                    // not rethrown, so they do not escape the queue's event handler.
                    Log.ErrorFormat("Error in EngineDiagnoserService.PerformDiagnosis : {0}. Stack :{1}",
                        e.Message, e.StackTrace);
                }
            }
        }

        public void Connect()
        {
            _connectionStringDiagnoserQueue.ConnectConsumer(_engineConfiguration.EngineConfiguration);
        }

        /// <summary>
        /// Nothing is released here, and the queue subscription stays in place.
        /// </summary>
        public void Stop()
        {
        }
    }
}
