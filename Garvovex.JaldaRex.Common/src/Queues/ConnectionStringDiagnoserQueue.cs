/*
 * Carries diagnose requests out to engines and their responses back, as JSON in UTF-8 message
 * bodies. A requesting side calls ConnectProducer; SendRequest then publishes to the request
 * exchange, and OnResponse fires for each reply. Each engine calls ConnectConsumer, which binds
 * its own request queue to that exchange and raises OnRequest, and the engine answers through
 * SendResponse on the one shared response queue. Incoming messages run on separate tasks, so
 * handlers may overlap and run in any order.
 */
using System;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Garvovex.JaldaRex.Common.Messaging;
using Garvovex.Reporting.Engine.Messages.Diagnostics;

namespace Garvovex.JaldaRex.Common.Queues
{
    /// <summary>
    ///   This class serves to implement part of the Scatter Gather pattern
    /// </summary>
    public class ConnectionStringDiagnoserQueue : IDisposable
    {
        private readonly ICommunication _communication;
        /// <summary>
        /// SendResponse uses this producer, so ConnectConsumer must run before any response is
        /// sent.
        /// </summary>
        private ISimpleProducer _responseProducer;
        private IEventingConsumer _requestConsumer;
        private IFanoutProducer _requestProducer;
        private IEventingConsumer _responseConsumer;
        private const string RequestExchangeName = "ConnectionStringDiagnoser_RequestExchange";
        private const string ConsumerQueueNameFormat = "ConnectionStringDiagnoser_Request_{0:D}";
        private const string ResponseQueueName = "ConnectionStringDiagnoser_Response";

        public ConnectionStringDiagnoserQueue(ICommunication communication)
        {
            _communication = communication;
        }

        private void ConnectRequestProducer()
        {
            // Created at most once; later connect calls reuse the existing producer.
            _requestProducer = _requestProducer ?? _communication.GetProducer<IFanoutProducer>(p=>p.Declare(RequestExchangeName));
                            
        }

        void IDisposable.Dispose()
        {
        }

        public void ConnectConsumer(Engine.EngineConfiguration engineConfiguration)
        {
            ConnectRequestProducer();

            // Each engine id yields a distinct queue name, formatted with the invariant culture so
            // it does not vary by locale.
            var requestQueueName = string.Format(CultureInfo.InvariantCulture, ConsumerQueueNameFormat, engineConfiguration.Engine.EngineId);

            var responseProducerQueue = _communication.GetQueue(ResponseQueueName);
            _responseProducer = _communication.GetProducer<ISimpleProducer>(responseProducerQueue);

            var queue = _communication.GetQueue(requestQueueName);
            _requestConsumer = _communication.GetConsumer<IEventingConsumer>(queue, c => c.Received += (sender, args) =>
            {
                // Handling moves to a long-running task so slow OnRequest handlers do not hold up
                // the consumer callback; the tasks are not awaited, so their order is not kept.
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    DoOnRequest(sender, args);
                }, TaskCreationOptions.LongRunning);
            });
            // Binding the engine queue to the request exchange is what lets SendRequest reach this
            // engine.
            _requestProducer.Bind(queue);
        }

        private void DoOnRequest(object sender, IReceivedEventArgs args)
        {
            var request = Encoding.UTF8.GetString(args.Body);
            try
            {
                var infoRequest = JsonConvert.DeserializeObject<DiagnoseRequestMessage>(request);
                // Copying the event to a local before the null check keeps an unsubscribe between
                // the check and the call from invoking null.
                var handler = OnRequest;
                if (handler != null)
                {
                    handler(this, infoRequest);
                }
            }
            catch (Exception ex)
            {
                // A malformed body or a handler exception is logged with its stack trace and is
                // not rethrown.
                Log.Error("ERROR in RegisterForGenericRequests, in consumer.Received event : " + ex.StackTrace);
            }
        }

        public event EventHandler<DiagnoseRequestMessage> OnRequest;

        public void SendResponse(DiagnoseResponseMessage diagnoseResponse)
        {
            var message = JsonConvert.SerializeObject(diagnoseResponse);
            var body = Encoding.UTF8.GetBytes(message);

            _responseProducer.Send(body);
        }

        public void ConnectProducer()
        {
            ConnectRequestProducer();

            // The response queue name is fixed, so every engine replies into the one queue that
            // this consumer reads.
            var responseQueue = _communication.GetQueue(ResponseQueueName);
            _responseConsumer = _communication.GetConsumer<IEventingConsumer>(responseQueue, c => c.Received += (sender, args) =>
            {
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    DoOnResponse(sender, args);
                }, TaskCreationOptions.LongRunning);
            });
        }

        private void DoOnResponse(object sender, IReceivedEventArgs args)
        {
            var response = Encoding.UTF8.GetString(args.Body);
            try
            {
                var diagnoseResponse = JsonConvert.DeserializeObject<DiagnoseResponseMessage>(response);
                var handler = OnResponse;
                if (handler != null)
                {
                    handler(this, diagnoseResponse);
                }
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Error receiving Diagnostic Responses from Engines:{0}", ex.StackTrace);
            }
        }

        public event EventHandler<DiagnoseResponseMessage> OnResponse;

        public void SendRequest(DiagnoseRequestMessage diagnoseRequest)
        {
            var request = JsonConvert.SerializeObject(diagnoseRequest);
            var body = Encoding.UTF8.GetBytes(request);

            // ConnectProducer or ConnectConsumer must run first, since either one creates the
            // request producer.
            _requestProducer.Send(body);
        }

        private static readonly Utils.NPLog Log = Utils.NPLogManager.GetLogger(typeof(ConnectionStringDiagnoserQueue));
    }
}
