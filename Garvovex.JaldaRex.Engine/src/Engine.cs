/*
 * Concrete engine that talks to the scheduler over an EasyNetQ bus. Whenever the base state
 * machine asks it to set up listeners, it creates a RabbitEngineBus for publishing and subscribes
 * to engine topic mapping broadcasts, retrying every 10 seconds until the bus is connected. Status
 * updates are published on a pool task. Heartbeats run in a long-running loop that publishes the
 * status with a time-to-live and then sleeps for the heartbeat period, until cancelled. A failed
 * publish is logged and reported to the base class as a network error, which moves the state
 * machine from Online back to Disconnected.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using EasyNetQ;
using EasyNetQ.FluentConfiguration;
using Newtonsoft.Json;
using Garvovex.JaldaRex.Common.Engine;
using Garvovex.JaldaRex.Common.Messages;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Engine.Consumer;
using Garvovex.JaldaRex.Engine.Messaging;
using Garvovex.Printing;

namespace Garvovex.JaldaRex.Engine
{
    class Engine : EngineCore
    {
        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(Engine));
        public const int DefaultHeartBeatPeriod = 60000;

        private IEngineBus _engineBus;
        private CancellationTokenSource _heartBeatCancellationTokenSource;
        /// <summary>
        /// Period in milliseconds, as passed to Thread.Sleep. It falls back to 60000 when there is
        /// no configuration yet or the configured value is 0.
        /// </summary>
        private int HearthBeatPeriod
        {
            get
            {
                if (EngineConfiguration == null
                    || EngineConfiguration.Engine == null
                    || EngineConfiguration.Engine.HearthBeatPeriod == 0)
                {
                    return DefaultHeartBeatPeriod;
                }

                return EngineConfiguration.Engine.HearthBeatPeriod;
            }
        }

        public Engine(IBus bus, IEngineConsumer consumer, ICompositionService compositionService,
                      IEngineMessagingService engineMessagingService, Options options)
            : base(
                bus,
                consumer,
                compositionService,
                engineMessagingService,
                options)
        {
        }

        protected override void InitializeListeners(IBus bus)
        {
            // Recreated on every call. The base class calls this on each entry into Disconnected
            // from Initialized or Disabled, and the mapping subscription is registered again each
            // time.
            _engineBus = new RabbitEngineBus(bus, EngineId);

            RegisterBroadcastSafeListener<EngineTopicMappingMessage>(bus, msg => OnEngineTopicMappingCore(msg));
        }

        private void RegisterBroadcastSafeListener<T>(IBus bus, Action<T> onMessage)
            where T : class
        {
            if (bus.IsConnected)
            {
                // The subscription id is the host name, so each host subscribes separately and
                // receives its own copy of every broadcast. Auto-delete is turned off so the
                // subscription's queue is kept when the connection drops.
                bus.Subscribe(Dns.GetHostName(),
                    (T msg) =>
                        {
                            try
                            {
                                onMessage(msg);
                                // The debug dump runs only after the handler succeeds. A failing
                                // message is dumped by the warning below instead.
                                if (_log.IsDebugEnabled)
                                {
                                    _log.DebugFormat("Received inbound message. Message:\n{0}", JsonConvert.SerializeObject(msg));
                                }
                            }
                            catch (Exception e)
                            {
                                // Handler exceptions are logged with the message body and
                                // swallowed, so one bad message does not end the subscription.
                                _log.Warn(string.Format("Exception while processing an inbound message. Message:\n{0}", JsonConvert.SerializeObject(msg)), e);
                            }
                        },
                    (ISubscriptionConfiguration cfg) => cfg.WithAutoDelete(false));
                return;
            }

            // If the bus is not connected yet, registration is retried after 10 seconds in a
            // continuation, repeating until the bus reports it is connected.
            Task
                .Delay(TimeSpan.FromSeconds(10))
                .ContinueWith(t => RegisterBroadcastSafeListener(bus, onMessage));
        }

        private void PublishMessage<T>(T message, int ttl = -1)
            where T : EngineOutputMessage
        {
            // Nothing is published until InitializeListeners has created the bus.
            if (_engineBus == null) return;
            // The id is copied in before each publish because the bus is created while EngineId is
            // still empty, and EngineId is set only later when a topic mapping configures the
            // engine.
            _engineBus.EngineId = EngineId;
            try
            {
                // A negative ttl, which is the default, publishes without a time-to-live. Any
                // other value is passed along.
                if (ttl < 0)
                {
                    _engineBus.Publish(message);
                }
                else
                {
                    _engineBus.Publish(message, ttl);
                }
            }
            catch (Exception ex)
            {
                _log.Error("Network error", ex);
                SignalNetworkError();
            }
        }

        protected override void SendStatusUpdate()
        {
            // Runs off the caller's thread, so the state machine transition that triggered it does
            // not wait on the network.
            Task.Run(() =>
                {
                    _log.Debug("Send status to scheduler");
                    var msg = new EngineStatusOutputMessage
                              {
                                  Status = Status
                              };
                    PublishMessage(msg, -1);
                }
            );
        }

        protected override void StartHeartbeat()
        {
            // StopHeartbeat only cancels its source, so the old source is disposed here before a
            // new one is created on restart.
            if (_heartBeatCancellationTokenSource != null)
            {
                _heartBeatCancellationTokenSource.Dispose();
            }
            _heartBeatCancellationTokenSource = new CancellationTokenSource();
            SendHeartbeat(_heartBeatCancellationTokenSource.Token);
        }

        private void SendHeartbeat(CancellationToken cancToken)
        {
            // use a separate thread
            Task.Factory.StartNew(() =>
                {
                    while (!cancToken.IsCancellationRequested)
                    {
                        _log.Debug("Send heartbeat to scheduler");

                        var msg = new EngineStatusOutputMessage
                                  {
                                      Status = Status,
                                      EngineId = EngineId
                                  };

                        // The time-to-live is the period with a floor of 1000. For example, a
                        // configured period of 500 gives a ttl of 1000 while the loop still sleeps
                        // only 500.
                        PublishMessage(msg, Math.Max(HearthBeatPeriod, 1000));

                        // Cancellation is checked only between iterations, so a stop takes effect
                        // once the current sleep ends.
                        Thread.Sleep(HearthBeatPeriod);
                    }
                }, cancToken,
                TaskCreationOptions.LongRunning,
                TaskScheduler.Current);
        }

        protected override void StopHeartbeat()
        {
            if (_heartBeatCancellationTokenSource == null)
            {
                return;
            }
            // Cancelling only ends the loop at its next check. The source itself is disposed by
            // the next StartHeartbeat.
            _heartBeatCancellationTokenSource.Cancel();
        }
    }
}
