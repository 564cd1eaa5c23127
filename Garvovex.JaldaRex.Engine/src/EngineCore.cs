/*
 * Abstract engine base that drives its lifecycle with a Stateless state machine and keeps one
 * status object that callers read. It starts in Starting and fires Initialized in the constructor,
 * which moves it to Disconnected and asks the subclass to set up listeners. A topic mapping that
 * lists this host's lower-cased name configures the engine and moves it to Online. Entering Online
 * starts the heartbeat, the consumer, the composition service and, when a Rabbit host is set, the
 * messaging service; leaving Online stops these. A later mapping that drops or changes this host's
 * engine id, or a network error, returns it to Disconnected.
 */
using System;
using System.Net;
using EasyNetQ;
using Newtonsoft.Json;
using Garvovex.JaldaRex.Common.Engine;
using Garvovex.JaldaRex.Common.Messages;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Engine.Consumer;
using Garvovex.JaldaRex.Engine.Messaging;
using Stateless;
using Garvovex.Printing;
using Autofac;

namespace Garvovex.JaldaRex.Engine
{
    /// <summary>
    /// Base class for an engine
    /// </summary>
    public abstract class EngineCore : IEngine, IHasEngineConfiguration
    {
        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(EngineCore));

        /// <summary>
        /// Later triggers go through TriggerFsm, which locks on this machine so transitions fired
        /// from broadcast handlers and from publish failures do not interleave.
        /// </summary>
        private readonly StateMachine<EngineFsmState, EngineFsmTrigger> _fsm;
        private readonly IEngineMessagingService _engineMessagingService;
        private readonly Options _options;
        private readonly EngineStatus _status;
        private readonly ICompositionService _compositionService;
        private readonly IEngineConsumer _consumer;

        public EngineStatus Status => _status;

        protected abstract void InitializeListeners(IBus bus);
        protected abstract void SendStatusUpdate();
        protected abstract void StartHeartbeat();
        protected abstract void StopHeartbeat();
        /// <summary>
        /// Empty Guid until the first matching topic mapping configures the engine.
        /// </summary>
        protected Guid EngineId { get; private set; }

        protected EngineCore(IBus bus, IEngineConsumer consumer, ICompositionService compositionService,IEngineMessagingService engineMessagingService, Options options)
        {
            if (consumer == null)
                throw new ArgumentNullException(nameof(consumer));

            if (compositionService == null)
                throw new ArgumentNullException(nameof(compositionService));

            // The composition service must be both startable and disposable, because entering
            // Online starts it and leaving Online disposes it.
            if (!(compositionService is IStartable) || !(compositionService is IDisposable))
                throw new ArgumentException($"{nameof(compositionService)} is expected to be IDisposable and IStartable");

            if (bus == null)
                throw new ArgumentNullException(nameof(bus));

            if (engineMessagingService == null)
                throw new ArgumentNullException(nameof(engineMessagingService));

            if (options == null)
                throw new ArgumentNullException(nameof(options));

            _consumer = consumer;
            _compositionService = compositionService;
            _engineMessagingService = engineMessagingService;
            _options = options;

            // Processors reports the configured resolver count. ServiceStatus starts as Starting
            // and is changed only through SetServiceStatus.
            _status = new EngineStatus
            {
                ServiceStatus = EngineServiceStatus.Starting,
                Processors = options.ResolversCount
            };

            _fsm = new StateMachine<EngineFsmState, EngineFsmTrigger>(EngineFsmState.Starting);
            _fsm.OnTransitioned(t =>
                _log.DebugFormat("FSM complete transition {0} -> {1} caused by trigger {2}", 
                        t.Source, t.Destination, t.Trigger));
            _fsm.OnUnhandledTrigger((state, trigger) => 
                _log.ErrorFormat("Unhandled FSM trigger {0} in state {1}", trigger, state));

            // Inactive is only a parent state that groups Starting and Disconnected.
            _fsm.Configure(EngineFsmState.Inactive);

            _fsm.Configure(EngineFsmState.Starting)
                .SubstateOf(EngineFsmState.Inactive)
                .Permit(EngineFsmTrigger.Initialized, EngineFsmState.Disconnected);

            // Re-entering on Disabled runs listener setup again. Entries from Disabled and
            // NetworkError change the status without sending an update, while entry from
            // Initialized sends one.
            _fsm.Configure(EngineFsmState.Disconnected)
                .SubstateOf(EngineFsmState.Inactive)
                .Permit(EngineFsmTrigger.Configured, EngineFsmState.Online)
                .PermitReentry(EngineFsmTrigger.Disabled)
                .OnEntryFrom(EngineFsmTrigger.Disabled, () =>
                {
                    InitializeListeners(bus);
                    SetServiceStatus(EngineServiceStatus.Disconnected, false);
                })
                .OnEntryFrom(EngineFsmTrigger.NetworkError, () =>
                    SetServiceStatus(EngineServiceStatus.Disconnected, false))
                .OnEntryFrom(EngineFsmTrigger.Initialized, () =>
                {
                    InitializeListeners(bus);
                    SetServiceStatus(EngineServiceStatus.Disconnected, true);
                });

            _fsm.Configure(EngineFsmState.Online)
                .Permit(EngineFsmTrigger.Disabled, EngineFsmState.Disconnected)
                .Permit(EngineFsmTrigger.NetworkError, EngineFsmState.Disconnected)
                .OnEntry(() =>
                {
                    // The heartbeat starts first, and then the status update announces that the
                    // engine is online before the consumer starts.
                    StartHeartbeat();
                    SetServiceStatus(EngineServiceStatus.Online, true);
                    // The shared lock keeps starting and stopping the consumer and composition
                    // service from overlapping.
                    lock (_startStopLock)
                    {
                        _consumer.Start(EngineId);
                        (_compositionService as IStartable)?.Start();
                        // Without a Rabbit host the messaging service is not connected.
                        if (_options.RabbitHost != null)
                        {
                            _engineMessagingService.Connect();
                        }
                    }
                })
                .OnExit(() =>
                {
                    StopHeartbeat();
                    lock(_startStopLock)
                    {
                        // The consumer is stopped and the composition service is disposed. Their
                        // Start calls run again on the next entry into Online.
                        _consumer.Stop();
                        (_compositionService as IDisposable)?.Dispose();
                    }
                });

            // Fired directly rather than through TriggerFsm. This makes the subclass's
            // InitializeListeners run during construction, while EngineId is still empty.
            _fsm.Fire(EngineFsmTrigger.Initialized);
        }

        /// <summary>
        /// Used only by the Online entry and exit actions.
        /// </summary>
        private readonly object _startStopLock = new object();

        /// <summary>
        /// Returns the live status object rather than a copy, so callers see later changes to
        /// ServiceStatus.
        /// </summary>
        public EngineStatus GetStatus()
        {
            return _status;
        }

        public EngineConfiguration EngineConfiguration { get; private set; }

        public void OnEngineTopicMappingCore(EngineTopicMappingMessage msg)
        {
            // Configurations are keyed by lower-cased host name, so a host named Node-A looks up
            // node-a.
            string hostName = Dns.GetHostName().ToLowerInvariant();

            if (msg.EngineConfigurations == null)
            {
                return;
            }

            // While Disconnected, only a mapping that lists this host configures the engine, and
            // any other mapping is ignored. The configuration is stored before Configured fires,
            // so it is already in place when Online starts the heartbeat and services.
            if (_fsm.IsInState(EngineFsmState.Disconnected))
            {
                EngineConfiguration engCfg;
                if (!msg.EngineConfigurations.TryGetValue(hostName, out engCfg))
                {
                    return;
                }

                EngineConfiguration = engCfg;
                EngineId = engCfg.Engine.EngineId;
                
                if (_log.IsDebugEnabled)
                {
                    _log.DebugFormat("Configuring this engine (Host: {0} ) as EngineId = {1}", hostName, EngineId);
                    _log.DebugFormat("New configuration is: {0}", JsonConvert.SerializeObject(engCfg));
                }

                TriggerFsm(EngineFsmTrigger.Configured);
                return;
            }

            // we are already configured
            if (EngineId != default(Guid))
            {
                // Disables the engine when this host is missing from the mapping or is mapped to a
                // different engine id. After that, the next mapping that lists this host
                // configures the engine again, possibly with a new id.
                EngineConfiguration engCfg;
                if (msg.EngineConfigurations.TryGetValue(hostName, out engCfg) && EngineId == engCfg.Engine.EngineId)
                {
                    // new message has the same as current engineId, no reconfiguring is needed
                    return;
                }

                _log.DebugFormat("Disable engine (Host: {0} )", hostName);
                TriggerFsm(EngineFsmTrigger.Disabled);
            }
        }

        private void SetServiceStatus(EngineServiceStatus status, bool sendUpdate)
        {
            // Repeating the current status does nothing, not even a status update.
            if (_status.ServiceStatus == status)
            {
                return;
            }

            _log.DebugFormat("Service status transition '{0}' -> '{1}'", _status.ServiceStatus, status);
            _status.ServiceStatus = status;

            if (sendUpdate)
            {
                SendStatusUpdate();
            }
        }

        protected void TriggerFsm(EngineFsmTrigger trigger)
        {
            // Entry and exit actions run inside this lock, so a trigger waits until any running
            // transition has finished.
            lock (_fsm)
            {
                _fsm.Fire(trigger);
            }
        }

        protected void SignalNetworkError()
        {
            // From Online this moves to Disconnected, which stops the heartbeat and the consumer.
            // In any other state the trigger is unhandled and only logged.
            TriggerFsm(EngineFsmTrigger.NetworkError);
        }
    }
}
