/*
 * Runs the scheduler's background side: it dispatches enqueued task executions to the task runner,
 * tracks engine and execution heartbeats, and talks to engines over the RabbitMQ bus. Start wipes
 * leftover queue and connection state, then starts four self-repeating loops: bus resubscription,
 * stuck-execution checks, unreachable-engine checks and engine-topic broadcasts, plus a periodic
 * reschedule. Database work runs inside _sessionManager.WithSession callbacks. Side effects such
 * as Reschedule, Quartz timeout jobs and runner calls are queued in postCommitActions and run only
 * after the callback returns. Reschedule is serialized by _rescheduleLock and is reached directly,
 * through the one-second throttle, or from bus messages.
 */
using Autofac;
using EasyNetQ;
using EasyNetQ.Producer;
using Newtonsoft.Json;
using NHibernate;
using NHibernate.Linq;
using Garvovex.JaldaRex.Common.Engine;
using Garvovex.JaldaRex.Common.Interfaces;
using Garvovex.JaldaRex.Common.Messages;
using Garvovex.JaldaRex.Common.Scheduler;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.Scheduler.Service;
using Quartz;
using System;
using Action = System.Action;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DataConnection = Garvovex.JaldaRex.Repo.Model.DataConnection;

namespace Garvovex.JaldaRex.Scheduler
{
    /// <summary>
    /// Created by the container and started through IStartable.Start; Dispose cancels the shared
    /// token that every repeating loop needs in order to re-arm itself.
    /// </summary>
    public class SchedulerCore : ISchedulerCore, IDisposable, IStartable
    {
        #region Fields

        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(SchedulerCore));

        /// <summary>
        /// Quartz group name shared by execution-timeout jobs and their triggers, so that a job can
        /// later be found again by execution id alone.
        /// </summary>
        private const string TimeoutJobCategory = "timeout_job";

        private readonly Options _options;

        private readonly ILicenseService _licenseService;

        private readonly IScheduler _quartzScheduler;

        private readonly ISchedulerBus _schedulerBus;
        /// <summary>
        /// Cancelled in Dispose; each loop passes its token to ContinueWith, so after cancellation
        /// no further pass is scheduled.
        /// </summary>
        private readonly CancellationTokenSource _serviceStopCancellationTokenSource;

        private readonly ISessionManager _sessionManager;
        private readonly ITaskService _taskService;
        private readonly ITaskExecutionRunner _schedulerTaskRunner;
        /// <summary>
        /// Wraps Reschedule with a one-second interval and is the path used by RequestReschedule
        /// and by incoming RescheduleMessage messages.
        /// </summary>
        private readonly ThrottledAction _throttledReschedule;
        /// <summary>
        /// Assigned only through the QuartzService setter and never in the constructor, so it is
        /// null until something sets it.
        /// </summary>
        private IQuartzTriggerService _quartzTriggerService;
        /// <summary>
        /// Starts at MinValue so the first PeriodicReschedule pass always finds more than ten
        /// seconds elapsed and reschedules.
        /// </summary>
        private DateTime _lastReschedule = DateTime.MinValue;
        /// <summary>
        /// Held for the whole of Reschedule so that two concurrent callers cannot both pick the
        /// same Enqueued executions.
        /// </summary>
        private readonly object _rescheduleLock = new object();
        private RabbitManagementUtils _rabbitManagementUtils;
        /// <summary>
        /// Bus state seen on the previous CheckBusStatusAndRegisterAllListeners pass, used to spot
        /// a disconnected-to-connected transition.
        /// </summary>
        private bool _isBusConnectedOld;
        /// <summary>
        /// Holds every live bus subscription; it is cleared and refilled on resubscription and
        /// disposed in Dispose.
        /// </summary>
        private readonly List<IDisposable> _subscriptions;
        private readonly IList<string> _schedulerSupportedTaskTypes;

        /// <summary>
        /// Last topic map actually published; lets BroadcastEngineTopicMap send one empty map after
        /// the last enabled engine disappears.
        /// </summary>
        private EngineTopicMappingMessage _lastEngineTopicMessage;
        private IDisposable _errorSubscription;
        private ITaskExecutionProgressService _progressService;

        private readonly IEnumerable<IPlanNodeExecutor> _nodeExecutorsList;

        #endregion

        #region Constructor

        /// <summary>
        /// Dependencies other than licenseService, engineTaskFactory and managementUtils are
        /// null-checked. The raw IBus is wrapped in a RabbitSchedulerBus, so all bus traffic from
        /// this class goes through that wrapper.
        /// </summary>
        public SchedulerCore(ISessionManager sessionManager,
                             ITaskService taskService,
                             ITaskExecutionRunner schedulerTaskRunner,
                             IScheduler quartzScheduler,
                             IBus bus,
                             Options options,
                             IEngineTaskFactory engineTaskFactory,
                             ILicenseService licenseService,
                             RabbitManagementUtils managementUtils,
                             ITaskExecutionProgressService progressService,
                             IEnumerable<IPlanNodeExecutor> nodeExecutorsList)
        {
            if (sessionManager == null)
                throw new ArgumentNullException("sessionManager");

            if (taskService == null)
                throw new ArgumentNullException("taskService");

            if (schedulerTaskRunner == null)
                throw new ArgumentNullException("schedulerTaskRunner");

            if (quartzScheduler == null)
                throw new ArgumentNullException("quartzScheduler");

            if (bus == null)
                throw new ArgumentNullException("bus");

            if (options == null)
                throw new ArgumentNullException("options");

            if (progressService == null)
                throw new ArgumentNullException("progressService");

            if (nodeExecutorsList == null)
                throw new ArgumentNullException("nodeExecutorsList");

            _sessionManager = sessionManager;
            _taskService = taskService;
            _schedulerTaskRunner = schedulerTaskRunner;
            _quartzScheduler = quartzScheduler;
            _schedulerBus = new RabbitSchedulerBus(bus);
            _options = options;
            _licenseService = licenseService;

            _subscriptions = new List<IDisposable>();
            _serviceStopCancellationTokenSource = new CancellationTokenSource();
            // Passing the method group means throttled calls run the same locked Reschedule as
            // direct calls.
            _throttledReschedule = new ThrottledAction(Reschedule, TimeSpan.FromSeconds(1));
            // A null SupportedTasks becomes an empty list, in which case Reschedule's Contains
            // filter matches no execution and nothing is dispatched.
            _schedulerSupportedTaskTypes = engineTaskFactory.SupportedTasks ?? new List<string> { };
            _rabbitManagementUtils = managementUtils;
            _progressService = progressService;
            _nodeExecutorsList = nodeExecutorsList;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Option values are in milliseconds; for example an EngineHeartbeatMs of 5000 gives a
        /// five-second period, which BroadcastEngineTopicMap sends back to engines as an int.
        /// </summary>
        public TimeSpan EngineHeartbeatPeriod { get { return TimeSpan.FromMilliseconds(_options.EngineHeartbeatMs); } }
        public TimeSpan EngineHeartbeatOfflineThresold { get { return TimeSpan.FromMilliseconds(_options.EngineHeartbeatOfflineThresoldMs); } }

        public TimeSpan ExecutionHeartbeatStuckThresold { get { return TimeSpan.FromMilliseconds(_options.ExecutionHeartbeatStuckThresoldMs); } }

        /// <summary>
        /// Write-only; it must be set before a NotifyTriggerChangesMessage is handled, since
        /// OnTriggerChangesMessage dereferences it.
        /// </summary>
        public IQuartzTriggerService QuartzService
        {
            set { _quartzTriggerService = value; }
        }

        #endregion

        #region ISchedulerCore

        public void RequestReschedule()
        {
            _throttledReschedule.Invoke();
        }

        public void Dispose()
        {
            // Cancelling first stops the repeating loops from re-arming before their subscriptions
            // are torn down.
            _serviceStopCancellationTokenSource.Cancel();
            _subscriptions.ForEach(s => s.Dispose());
            if (_errorSubscription != null)
                _errorSubscription.Dispose();
        }

        #endregion

        #region IStartable

        /// <summary>
        /// Order matters: queues are purged before listeners subscribe, so stale messages from an
        /// earlier run are not consumed. Each Check/Broadcast/Periodic call here runs once
        /// immediately and then schedules its own next pass.
        /// </summary>
        public void Start()
        {
            CleanupRabbitMqCluster();
            // Every data connection goes back to Unknown at startup because statuses left from a
            // previous process can no longer be relied on.
            ResetConnectionStatus();

            // Passing true forces subscription on the first pass even if the bus already reports
            // connected, since _isBusConnectedOld starts false only by default.
            CheckBusStatusAndRegisterAllListeners(true);

            // True only for this startup call: every Assigned, Running or Timeout execution is
            // reset regardless of heartbeat, because no engine work from before the restart is
            // being tracked.
            CheckStuckExecutions(true);
            CheckUnreachableEngines();

            BroadcastEngineTopicMap();
            PeriodicReschedule();

            _log.Debug("Scheduler component started");
        }

        #endregion

        #region Functions

        private void CleanupRabbitMqCluster()
        {
            _rabbitManagementUtils.PurgeAllQueues();
            // The returned handle is kept so Dispose can release the error listener separately
            // from _subscriptions.
            _errorSubscription = _rabbitManagementUtils.AddDefaultErrorListener();
        }

        private void ResetConnectionStatus()
        {
            _sessionManager.WithSession(session =>
            {
                var conns = session.QueryOver<DataConnection>().List();
                foreach (var dataConnection in conns)
                {
                    // Only the tracked entities are modified and no explicit save is called; the
                    // change is left to the session handling inside WithSession.
                    dataConnection.ConnectionStatus = DataConnection.DataConnectionStatus.Unknown;
                }
            }, IsolationLevel.ReadCommitted);
        }

        /// <summary>
        /// Runs every ten seconds. It resubscribes when forced, or when the bus went from
        /// disconnected to connected since the last pass. Example: pass A sees the bus down
        /// (old=false), pass B sees it up (current=true, old=false), so B disposes old
        /// subscriptions and registers all listeners again.
        /// </summary>
        private void CheckBusStatusAndRegisterAllListeners(bool forceNewSubscription)
        {
            var currentBusState = _schedulerBus.IsConnected;
            try
            {
                // While the bus stays connected, or stays down, nothing is touched, so steady
                // state costs only a status read.
                if (forceNewSubscription || (currentBusState && !_isBusConnectedOld))
                {
                    if (_subscriptions.Count > 0)
                    {
                        _subscriptions.ForEach(s => s.Dispose());
                        _subscriptions.Clear();
                    }
                    RegisterAllEngineOutboundMessageListeners();
                    RegisterAllSchedulerInboundMessageListeners();
                    // Cleared only after both registrations succeed; the value is carried into the
                    // next pass through the continuation closure.
                    forceNewSubscription = false;
                }
            }
            catch (Exception ex)
            {
                // A failure part-way through registration forces a full retry on the next pass,
                // even if the bus state has not changed.
                forceNewSubscription = true;
                _log.Error("Error running check bus status and register all listeners", ex);
            }
            finally
            {
                // Recorded in finally so the transition check compares against what this pass saw,
                // whether or not it succeeded.
                _isBusConnectedOld = currentBusState;
                // The next pass is a continuation, not a loop, so no thread is held between
                // passes; Delay itself is not cancelled, only the continuation.
                System.Threading.Tasks.Task
                    .Delay(TimeSpan.FromSeconds(10))
                    .ContinueWith(
                        t => CheckBusStatusAndRegisterAllListeners(forceNewSubscription),
                        _serviceStopCancellationTokenSource.Token);
            }
        }

        private void OnAbortExecutionMessage(AbortExecutionSchedulerMessage msg)
        {
            AbortTaskExecution(msg.ExecutionId);
        }

        private void OnTriggerChangesMessage(NotifyTriggerChangesMessage msg)
        {
            // Hands the task id to the Quartz trigger service so it can pick up changed triggers
            // for that task.
            _quartzTriggerService.PingTask(msg.TaskId);
        }

        private void OnRescheduleMessage(RescheduleMessage msg)
        {
            // Goes through the throttle, so a burst of these messages collapses into few
            // Reschedule runs.
            RequestReschedule();
        }

        private void RegisterAllSchedulerInboundMessageListeners()
        {
            RegisterSchedulerInboundMessageListener<NotifyTriggerChangesMessage>(OnTriggerChangesMessage);
            RegisterSchedulerInboundMessageListener<RescheduleMessage>(OnRescheduleMessage);
            RegisterSchedulerInboundMessageListener<AbortExecutionSchedulerMessage>(OnAbortExecutionMessage);
        }

        /// <summary>
        /// Each handler is wrapped so that an exception is logged with the serialized message
        /// instead of escaping into the bus consumer. Failures are logged at Debug level, not
        /// Error.
        /// </summary>
        private void RegisterSchedulerInboundMessageListener<T>(Action<T> onMessage)
            where T : SchedulerInboundMessage
        {
            _subscriptions.Add(_schedulerBus.Subscribe<T>(msg =>
            {
                try
                {
                    _log.Debug($"Received inbound message. Message:\n{JsonConvert.SerializeObject(msg)}");
                    onMessage.Invoke(msg);
                }
                catch (Exception ex)
                {
                    _log.Debug($"Exception while processing an inbound message. Message:\n{JsonConvert.SerializeObject(msg)}", ex);
                }
            }));
        }

        private void RegisterAllEngineOutboundMessageListeners()
        {
            RegisterEngineOutboundMessageListener<EngineStatusOutputMessage>(OnEngineStatusUpdate);
        }

        /// <summary>
        /// Runs every ten seconds but only reschedules if no reschedule of any origin happened in
        /// the last ten seconds. For example, a throttled reschedule four seconds ago makes this
        /// pass skip. Duration() takes the absolute gap, so a clock that moved backwards still
        /// counts as elapsed time.
        /// </summary>
        private void PeriodicReschedule()
        {
            try
            {
                if ((DateTime.UtcNow - _lastReschedule).Duration() > TimeSpan.FromSeconds(10))
                {
                    Reschedule();
                }
            }
            catch (Exception ex)
            {
                _log.Error("Error running periodic reschedule.", ex);
            }

            // Scheduled outside any finally block, but the try/catch above ensures an exception in
            // Reschedule still reaches this line.
            System.Threading.Tasks.Task
                .Delay(TimeSpan.FromSeconds(10))
                .ContinueWith(
                    t => PeriodicReschedule(),
                    _serviceStopCancellationTokenSource.Token);
        }

        #region Messages from Engine

        /// <summary>
        /// Same wrapping as the scheduler-inbound listener, but subscribes through
        /// SubscribeToEngine for messages engines publish.
        /// </summary>
        private void RegisterEngineOutboundMessageListener<T>(Action<T> onMessage)
            where T : EngineOutputMessage
        {
            _subscriptions.Add(_schedulerBus.SubscribeToEngine<T>(msg =>
            {
                try
                {
                    _log.Debug($"Received inbound message. Message:\n{JsonConvert.SerializeObject(msg)}");
                    onMessage.Invoke(msg);
                }
                catch (Exception ex)
                {
                    _log.Debug($"Exception while processing an inbound message. Message:\n{JsonConvert.SerializeObject(msg)}", ex);
                }
            }));
        }

        #endregion

        /// <summary>
        /// Every five seconds, publishes a map from lower-cased engine host to engine id and
        /// heartbeat period for all enabled engines, so engines learn their identity and how often
        /// to report.
        /// </summary>
        private void BroadcastEngineTopicMap()
        {
            try
            {
                if (!_schedulerBus.IsConnected)
                {
                    _log.Error("***************************************************\n" +
                               "Bus is not connected. Check RabbitMQ service status\n" +
                               "***************************************************");
                    // Returning inside try still runs the finally block, so the broadcast keeps
                    // retrying every five seconds until the bus connects.
                    return;
                }

                var engines = _sessionManager.WithSession(session =>
                {
                    return session
                        .Query<Repo.Model.Engine>()
                        .Where(engine => engine.Enabled)
                        .ToArray();
                }, IsolationLevel.ReadCommitted);

                // An empty engine list is published only when the previous map was non-empty, so
                // removing the last enabled engine sends exactly one empty map. Later empty
                // results just log a warning.
                if (engines.Length > 0 || (engines.Length == 0 && _lastEngineTopicMessage != null && _lastEngineTopicMessage.EngineConfigurations.Count > 0)) // make sure that after delete we always publish
                {
                    // ToDictionary throws on two engines whose hosts differ only in case; that
                    // exception is caught below and nothing is published on that pass.
                    var message = new EngineTopicMappingMessage
                    {
                        EngineConfigurations = engines.ToDictionary(
                            eng => eng.Host.ToLowerInvariant(),
                            eng => new EngineConfiguration
                            {
                                Engine = new EngineConfiguration.EngineConfig
                                {
                                    EngineId = eng.Id,
                                    HearthBeatPeriod = (int)EngineHeartbeatPeriod.TotalMilliseconds
                                }
                            })
                    };
                    // The second argument is passed to the bus wrapper as given.
                    _schedulerBus.PublishBroadcast(message, 4000);

                    // Stored only after a successful publish, so a failed publish does not
                    // suppress the later empty-map case.
                    _lastEngineTopicMessage = message;
                }
                else
                {
                    _log.Warn($"There are no engines online.");
                }
            }
            catch (Exception ex)
            {
                _log.Error("Error broadcastring engine-topic map.", ex);
            }
            finally
            {
                System.Threading.Tasks.Task
                    .Delay(TimeSpan.FromSeconds(5))
                    .ContinueWith(
                        t => BroadcastEngineTopicMap(),
                        _serviceStopCancellationTokenSource.Token);
            }
        }

        /// <summary>
        /// After startup this checks only Assigned executions whose heartbeat is older than the
        /// stuck threshold or whose TimeoutAt has passed. With a 60000 ms threshold, an Assigned
        /// execution last seen 61 seconds ago is reset.
        /// </summary>
        private void CheckStuckExecutions(bool includeRunningExecutions)
        {
            try
            {
                var postCommitActions = new List<Action>();
                _sessionManager.WithSession(session =>
                {
                    var now = DateTime.UtcNow;
                    // Deadline is computed once per pass so every execution is compared against
                    // the same instant.
                    var lastHeartbeatDeadline = now.Subtract(ExecutionHeartbeatStuckThresold);

                    var stuckExecutions =
                        (includeRunningExecutions
                            ? session
                                .Query<TaskExecution>()
                                .Where(e => e.Status == TaskExecution.TaskExecutionStatus.Assigned ||
                                            e.Status == TaskExecution.TaskExecutionStatus.Running ||
                                            e.Status == TaskExecution.TaskExecutionStatus.Timeout)
                            : session
                                .Query<TaskExecution>()
                                .Where(e => e.Status == TaskExecution.TaskExecutionStatus.Assigned)
                                .Where(e => 
                                    (e.LastHearthBeat.HasValue && e.LastHearthBeat.Value < lastHeartbeatDeadline) || 
                                    (e.TimeoutAt.HasValue && e.TimeoutAt.Value < now)));

                    // Reschedule is queued only when something was reset, so freed executions can
                    // be dispatched again after the session closes.
                    if (stuckExecutions.Any())
                    {
                        foreach (var taskExecution in stuckExecutions)
                        {
                            _progressService.ResetExecution(taskExecution.Id);
                        }
                        postCommitActions.Add(Reschedule);
                    }

                    // set last heartbeat on legacy executions
                    var legacy = session.Query<TaskExecution>()
                        .Where(e => e.Status == TaskExecution.TaskExecutionStatus.Running || e.Status == TaskExecution.TaskExecutionStatus.Assigned)
                        .Where(e => e.LastHearthBeat == null);
                    // Running or Assigned executions with no heartbeat are stamped with the
                    // current time. The heartbeat branch of the stuck query requires HasValue, so
                    // without a stamp they could never be judged stale by heartbeat.
                    foreach (var execution in legacy)
                    {
                        execution.LastHearthBeat = DateTime.UtcNow;
                    }
                }, IsolationLevel.ReadCommitted);

                // Runs after WithSession returns, so Reschedule opens its own session instead of
                // nesting inside this one.
                postCommitActions.ForEach(action => action.Invoke());

            }
            catch (Exception ex)
            {
                _log.Error("Error running check stuck executions.", ex);
            }
            finally
            {
                System.Threading.Tasks.Task
                    .Delay(TimeSpan.FromSeconds(10))
                    .ContinueWith(
                        t => CheckStuckExecutions(false),
                        _serviceStopCancellationTokenSource.Token);
            }
        }

        /// <summary>
        /// Every ten seconds, marks Online or Running engines Offline when their last heartbeat is
        /// older than the offline threshold. It then gives engines with no recorded heartbeat a
        /// starting timestamp.
        /// </summary>
        private void CheckUnreachableEngines()
        {
            try
            {
                var postCommitActions = new List<Action>();
                _sessionManager.WithSession(session =>
                {
                    var lastHeartbeatDeadline = DateTime.UtcNow.Subtract(EngineHeartbeatOfflineThresold);

                    var unreachableEngines = session
                        .Query<Repo.Model.Engine>()
                        .Where(engine => engine.Status == Repo.Model.EngineStatus.Online || engine.Status == Repo.Model.EngineStatus.Running)
                        .Where(engine => engine.LastHeartbeat.HasValue && engine.LastHeartbeat.Value < lastHeartbeatDeadline);

                    foreach (var engine in unreachableEngines)
                    {
                        _log.WarnFormat(
                            "Engine {0} has reached heartbeat timeout. Last recorded heartbeat: {1} - Offline thresold: {2}",
                            engine.Id,
                            engine.LastHeartbeat.HasValue ? engine.LastHeartbeat.Value.ToString() : "none",
                            EngineHeartbeatOfflineThresold);
                        // Status goes to Offline inside the same session, so the change belongs to
                        // this pass's unit of work.
                        OnEngineOffline(session, engine);
                    }

                    var heartbeatlessEngines = session
                        .Query<Repo.Model.Engine>()
                        .Where(engine => engine.Status == Repo.Model.EngineStatus.Online || engine.Status == Repo.Model.EngineStatus.Running)
                        .Where(engine => !engine.LastHeartbeat.HasValue);

                    foreach (var heartbeatlessEngine in heartbeatlessEngines)
                    {
                        // Stamping starts the offline clock: if no status message arrives within
                        // the threshold, a later pass finds this engine stale.
                        heartbeatlessEngine.LastHeartbeat = DateTime.UtcNow;
                    }
                }, IsolationLevel.ReadCommitted);

                postCommitActions.ForEach(action => action.Invoke());

            }
            catch (Exception ex)
            {
                _log.Error("Error running check unreachable engines.", ex);
            }
            finally
            {
                System.Threading.Tasks.Task
                    .Delay(TimeSpan.FromSeconds(10))
                    .ContinueWith(
                        t => CheckUnreachableEngines(),
                        _serviceStopCancellationTokenSource.Token);
            }
        }

        /// <summary>
        /// Virtual and protected so a subclass can change dispatch. Takes at most
        /// Environment.ProcessorCount Enqueued executions of supported task types, highest Priority
        /// first, then oldest Created. It marks them Assigned and dispatches them after the session
        /// ends. Example: on 8 cores with 20 enqueued, only the top 8 are assigned this round.
        /// </summary>
        protected virtual void Reschedule()
        {
            lock (_rescheduleLock)
            {
                var postCommitActions = new List<Action>();
                _sessionManager.WithSession(session =>
                {
                    #region take all ready tasks and schedule on the queue

                    var tasks =
                        session
                            .Query<TaskExecution>()
                            .Where(t => t.Status == TaskExecution.TaskExecutionStatus.Enqueued)
                            .Where(t => _schedulerSupportedTaskTypes.Contains(t.TaskType))
                            .OrderByDescending(t => t.Priority)
                            .ThenBy(t => t.Created)
                            .Take(Environment.ProcessorCount); // Schedule only available slots for engine (1 per core)

                    // Each iteration gets a fresh schedulerExec variable, so the queued lambdas
                    // below capture the right execution.
                    foreach (var schedulerExec in tasks)
                    {
                        schedulerExec.Status = TaskExecution.TaskExecutionStatus.Assigned;

                        if (schedulerExec.RunTimeout != null)
                        {
                            // RunTimeout is in milliseconds; a RunTimeout of 30000 sets TimeoutAt
                            // thirty seconds from now. The stuck-execution check also uses this
                            // value.
                            schedulerExec.TimeoutAt = DateTime.UtcNow.AddMilliseconds(schedulerExec.RunTimeout.Value);

                            // The Quartz job is created only after the session callback completes,
                            // outside the database transaction.
                            postCommitActions.Add(
                                () => ScheduleExecutionTimeout(schedulerExec.Id, schedulerExec.TimeoutAt.Value));
                        }

                        // MaxRetry always comes from the scheduler option, while priority, retry
                        // wait, task type and config come from the execution itself.
                        var execCfg = new ExecutionConfig
                        {
                            ExecutionId = schedulerExec.Id,
                            IncrementFiresCount = false,
                            SchedulingOptions = new SchedulingOptions
                            {
                                Priority = (int) schedulerExec.Priority,
                                MaxRetry = _options.SchedulerTaskMaxRetryDefault,
                                WaitBeforeRetry = schedulerExec.WaitBeforeRetry
                            },
                            TaskType = schedulerExec.TaskType,
                            TaskConfig = schedulerExec.Config,
                            TriggerId = schedulerExec.Trigger == null ? (Guid?) null : schedulerExec.Trigger.Id
                        };

                        postCommitActions.Add(
                            () => _schedulerTaskRunner.Execute(execCfg));
                    }

                    #endregion
                }, IsolationLevel.ReadCommitted);

                // Set before the runner calls execute, so PeriodicReschedule sees this run even if
                // dispatch takes a while.
                _lastReschedule = DateTime.UtcNow;

                // Runs while still holding _rescheduleLock, so dispatch from one Reschedule
                // finishes before another begins.
                postCommitActions.ForEach(action => action.Invoke());
            }
        }

        /// <summary>
        /// Registers a one-shot Quartz job of type OnExecutionTimeoutJob, keyed by the execution id
        /// in the timeout group, that fires at the given time. It carries the id as a string in the
        /// job data. Quartz rejects a second job with an existing key, so scheduling twice for one
        /// execution id fails.
        /// </summary>
        private void ScheduleExecutionTimeout(Guid executionId, DateTime at)
        {
            var job = JobBuilder.Create<OnExecutionTimeoutJob>()
                .WithIdentity(executionId.ToString(), TimeoutJobCategory)
                .UsingJobData("executionId", executionId.ToString())
                .Build();

            var trigger = TriggerBuilder.Create()
                .WithIdentity(executionId.ToString(), TimeoutJobCategory)
                .StartAt(at)
                .Build();

            // Blocks on the asynchronous Quartz call so that failures surface to the caller
            // synchronously.
            _quartzScheduler.ScheduleJob(job, trigger).GetAwaiter().GetResult();
        }

        private void RemoveExecutionTimeout(Guid executionId)
        {
            // Uses the same key as ScheduleExecutionTimeout, so the execution id alone identifies
            // the job.
            _quartzScheduler.DeleteJob(new JobKey(executionId.ToString(), TimeoutJobCategory)).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Loads the engine by id and sets its status, plus Enabled only when a value is given. A
        /// missing engine logs a warning and changes nothing. Exceptions are logged and swallowed,
        /// so callers continue in the same session.
        /// </summary>
        private void SetStatus(ISession session, Guid engineId, Repo.Model.EngineStatus status, bool? enabled = null)
        {
            try
            {
                var engine = session.Query<Repo.Model.Engine>().FirstOrDefault(e => e.Id == engineId);
                if (engine == null)
                {
                    _log.WarnFormat("Failed to set the status of engine {0} because no such engine exists.", engineId);
                    return;
                }

                engine.Status = status;

                if (enabled != null)
                    engine.Enabled = enabled.Value;
            }
            catch (Exception ex)
            {
                _log.Error($"An exception occured while trying to set status {status} for engine {engineId}.", ex);
            }
        }

        /// <summary>
        /// Shared offline path used both by the heartbeat timeout check and by engine status
        /// messages.
        /// </summary>
        private void OnEngineOffline(ISession session, Repo.Model.Engine engine)
        {
            SetStatus(session, engine.Id, Repo.Model.EngineStatus.Offline);
        }

        /// <summary>
        /// Marks the execution aborted, tells every plan node executor to abort it, then purges its
        /// pending RabbitMQ requests. The progress status is set before purging.
        /// </summary>
        public void AbortTaskExecution(Guid executionId)
        {
            var postCommitActions = new List<Action>();

            _progressService.SetAborted(executionId);
            foreach (var planNodeExecutor in _nodeExecutorsList)
            {
                planNodeExecutor.AbortPlan(executionId);
            }

            _rabbitManagementUtils.PurgeAllRequests(executionId);

            postCommitActions.ForEach(action => action.Invoke());
        }

        /// <summary>
        /// Handles engine status reports. Unknown or disabled engines are ignored. Otherwise the
        /// heartbeat time and processor count are recorded and the status is mapped. A move into
        /// Online triggers a reschedule after the session ends, since new capacity may be
        /// available.
        /// </summary>
        private void OnEngineStatusUpdate(EngineStatusOutputMessage msg)
        {
            var engineId = msg.EngineId;
            var engineStatus = msg.Status;

            var postCommitActions = new List<Action>();

            _sessionManager.WithSession(session =>
            {
                // Get is used with the id from the message. A null result and a disabled engine
                // are both ignored below, which also keeps reports from an OnAction engine from
                // changing state after it was disabled.
                var engine = session.Get<Repo.Model.Engine>(engineId);

                // check if engine exists and is enabled 
                if (engine == null || !engine.Enabled)
                {
                    _log.DebugFormat("Engine status update message ignored for nonexistent or not enabled engine. Message:\n{0}",
                                     JsonConvert.SerializeObject(msg));
                    return;
                }

                // set values
                engine.LastHeartbeat = DateTime.UtcNow;
                engine.AvailableProcessors = msg.Status.Processors;
                // Captured before the switch, because SetStatus changes engine.Status on this same
                // tracked entity.
                Repo.Model.EngineStatus initialPendingStatus = engine.Status;

                _log.DebugFormat("Engine {0} notify status change", engineId);

                // check status 
                switch (engineStatus.ServiceStatus)
                {
                    case EngineServiceStatus.Online:
                        SetStatus(session, engineId, Repo.Model.EngineStatus.Online);

                        // Reschedule only on a transition into Online, not on every heartbeat from
                        // an engine already Online.
                        if (initialPendingStatus != Repo.Model.EngineStatus.Online)
                        {
                            postCommitActions.Add(Reschedule);
                        }

                        break;
                    case EngineServiceStatus.OnAction:
                        // OnAction also sets Enabled to false, which drops the engine from the
                        // next topic broadcast and makes its later status messages ignored.
                        SetStatus(session, engineId, Repo.Model.EngineStatus.OnAction, false);
                        break;
                    default:
                        // Any other service status is treated as Offline.
                        SetStatus(session, engineId, Repo.Model.EngineStatus.Offline);

                        if (initialPendingStatus != Repo.Model.EngineStatus.Offline)
                        {
                            OnEngineOffline(session, engine);
                        }
                        break;
                }

            }, IsolationLevel.ReadCommitted);

            postCommitActions.ForEach(action => action.Invoke());
        }


        /// <summary>
        /// Public entry point for an execution's timeout: marks it timed out in the progress
        /// service, then runs Reschedule directly, not through the throttle.
        /// </summary>
        public void OnExecutionTimeout(Guid execId)
        {
            var postCommitActions = new List<Action>();

            _progressService.TimeoutExecution(execId);
            postCommitActions.Add(Reschedule);

            postCommitActions.ForEach(action => action.Invoke());
        }

        #endregion
    }
}
