/*
 * Runs one scheduled engine job. Run turns the raw configuration into the typed config I, starts a
 * heartbeat, calls the subclass's RunInternal, stops the heartbeat and reports the outcome through
 * the progress monitor. SetProgressMonitor and ExecutionId must be set before Run, because the
 * heartbeat and SendResult both use them. Abort only raises a flag: work stops when RunInternal
 * calls an AbortIfRequested overload, which throws AbortException for Run to catch and report as
 * Aborted. Any other exception is logged and reported as a failure.
 */
using System;
using Newtonsoft.Json.Linq;
using Garvovex.JaldaRex.Common.Engine;
using Garvovex.JaldaRex.Common.Scheduler;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service;
using System.Threading.Tasks;
using System.Threading;
using Garvovex.JaldaRex.Common;

namespace Garvovex.JaldaRex.Common.Task
{
    /// <inheritdoc />
    public abstract class BaseEngineTask<I> : IEngineTask where I : ITaskConfig
    {
        #region Create Protected properties

        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(BaseEngineTask<I>));
        /// <summary>
        /// Set through SetProgressMonitor. The heartbeat, SendResult and SendLog all call it
        /// directly, so it must be assigned before Run or SendLog.
        /// </summary>
        private ITaskExecutionProgressService _progressMonitor;

        /// <summary>
        /// The result of execution, may be the result object or an error message
        /// </summary>
        protected IEngineTaskResult Result { get; set; }

        /// <summary>
        /// Indicates whether or not the task has been asked to abort
        /// </summary>
        protected bool IsAbortRequested { get; private set; }

        #endregion        

        #region Implement ISchedulingAware

        public I Config { get; protected set; }

        /// <summary>
        /// Tags every monitor call and the logging context. TaskExecutionRunner assigns it before
        /// the task runs.
        /// </summary>
        public Guid ExecutionId { get; set; }

        /// <summary>
        /// Only raises the flag. Nothing stops until RunInternal next calls AbortIfRequested, so
        /// work that never checks runs to its end.
        /// </summary>
        public virtual void Abort()
        {
            IsAbortRequested = true;
        }

        #endregion

        #region Implement IEngineTask

        /// <summary>
        /// The completion status of the task
        /// </summary>
        private ExecutionComputationStatus _status = ExecutionComputationStatus.Idle;

        public ExecutionComputationStatus Status => _status;

        /// <summary>
        /// Holds the subclass's work. Its returned status goes to SendResult, so returning
        /// Completed is what lets GetResult hand back Result.
        /// </summary>
        public abstract ExecutionComputationStatus RunInternal();

        public IEngineTaskResult GetResult()
        {
            // _status starts Idle and changes only in SendResult. Completed and Aborting fall
            // through to return Result; every other listed status throws.
            switch (Status)
            {
                case ExecutionComputationStatus.Aborted:
                    throw new TaskAbortedException();
                case ExecutionComputationStatus.Idle:
                case ExecutionComputationStatus.Running:
                case ExecutionComputationStatus.Failed:
                    throw new TaskResultUnavailableException();
            }

            return Result;
        }

        /// <summary>
        /// Options used to schedule the current task
        /// </summary>
        public SchedulingOptions SchedulingOptions { get; set; }

        /// <summary>
        /// Recreated by each StartExecutionHeartbeat call, then cancelled and disposed in Run's
        /// finally block.
        /// </summary>
        private CancellationTokenSource _heartbeatCancellationTokenSource;

        public virtual void Run(object config)
        {
            // indicate that the task has started executing
            AddCompletionPercentage(0.1f);

            // Started before config parsing, so even a parse failure passes through the finally
            // that stops it.
            StartExecutionHeartbeat();

            // parse config
            var jConfig = config as JObject;
            ExecutionComputationStatus taskResultStatus = ExecutionComputationStatus.Idle;


            try
            {


                if (jConfig != null)
                {
                    SetInput(jConfig.ToObject<I>());
                }
                else if (config is I)
                {
                    SetInput(input: (I)config);
                }
                else
                {
                    // Caught by the general handler below, so an incompatible config is reported
                    // as a failed execution rather than thrown to the caller.
                    throw new ArgumentException("Type of configuration is not compatible with EngineTask");
                }

                taskResultStatus = RunInternal();


            }
            catch (AbortException)
            {
                // Reported as Aborted, whatever value the beforeAbort callback produced.
                SendResult(ExecutionComputationStatus.Aborted);
                return;
            }
            catch (Exception e)
            {
                // Logged as a warning with ExecutionId in the logging context. SendResult then
                // sets the status to Failed and passes the exception to AddFailurePercentage.
                _log.Warn(e.GetErrorMessage($"Cannot run Scheduler task {ExecutionId} due to an exception", true),new NPLoggingContext() { ExecutionId = ExecutionId});
                SendResult(e);
                return;
            }
            finally
            {
                // Runs on every path. In the catch paths it runs after SendResult, because their
                // return leaves through finally; on success the heartbeat stops before the result
                // is sent.
                StopExecutionHeartbeat();
                _log.Debug("Stopped heart beat");
            }
            // Reached only when the try block finished; after an abort or failure the catch
            // blocks have already sent the result and returned.
            SendResult(taskResultStatus);

            _log.Debug("Results sent to master");
        }


        #endregion


        #region Implement properties/invokables for subclass 

        /// <summary>
        /// Set the monitor where this execution will attach all events regarding the progress
        /// </summary>
        /// <param name="monitor">Monitor of this task</param>
        /// <exception cref="System.ArgumentNullException">If the monitor is null or is not a valid Monitor</exception>
        public void SetProgressMonitor(ITaskExecutionProgressService monitor)
        {
            if (monitor == null)
            {
                throw new ArgumentNullException(nameof(monitor));
            }
            _progressMonitor = monitor;
        }

        /// <summary>
        /// Let the execution stop if the execution was created with cancel flag
        /// </summary>
        /// <param name="beforeAbort">Executed before abort</param>
        protected void AbortIfRequested(Func<ExecutionComputationStatus> beforeAbort)
        {

            if (IsAbortRequested)
            {
                if (beforeAbort == null)
                {
                    throw new AbortException(null);
                }
                // Any exception from the callback is swallowed with a null value, so the abort
                // still happens.
                object executionResult;
                try
                {
                    executionResult = beforeAbort();
                }
                catch
                {
                    executionResult = null;
                }
                throw new AbortException(executionResult);
            }
        }

        /// <summary>
        /// Let the execution stop if the execution was created with cancel flag
        /// </summary>
        /// <param name="output">The output to be set in the <see cref="AbortException"/></param>
        protected void AbortIfRequested(ExecutionComputationStatus output)
        {

            // Wraps the fixed status in a callback. For example, AbortIfRequested(Completed)
            // throws AbortException(Completed) once Abort has been called.
            AbortIfRequested(() => output);
        }

        /// <summary>
        /// Let the execution stop if the execution was created with cancel flag
        /// </summary>
        protected void AbortIfRequested()
        {
            // The cast selects the callback overload, and null makes it throw AbortException(null)
            // without calling anything.
            AbortIfRequested((Func<ExecutionComputationStatus>)null);
        }

        public virtual void SetInput(I input)
        {
            Config = input;
        }

        protected void AddCompletionPercentage(float progressPct)
        {
        }

        protected void FailExecution(Exception ex)
        {
        }

        protected void AbortExecution()
        {
        }

        protected void SendResult(object result)
        {

            ExecutionComputationStatus taskResultStatus = ExecutionComputationStatus.Completed;

            // An exception always means Failed. Its message becomes the ExecutionResult's Result
            // and Success is false.
            if (result is Exception)
            {                
                _status = ExecutionComputationStatus.Failed;
            }
            else
            {
                // Any non-exception object that is not a status, including null, is treated as
                // Failed; AddFailurePercentage then receives a null exception.
                taskResultStatus = (result is ExecutionComputationStatus) ? (ExecutionComputationStatus)result : ExecutionComputationStatus.Failed;

                switch (taskResultStatus)
                {
                    case ExecutionComputationStatus.Aborted:
                    case ExecutionComputationStatus.Completed:
                    case ExecutionComputationStatus.Failed:
                    case ExecutionComputationStatus.Running:
                    case ExecutionComputationStatus.Aborting:
                        _status = taskResultStatus;
                        break;
                    // Idle, or any unlisted status, leaves _status unchanged. If it is still Idle,
                    // the monitor switch below reports nothing.
                    default:
                        _log.DebugFormat("RunInternal() returned unexpected status {0}",taskResultStatus);
                        break;
                } 
 
            }
           
            var executionResult = new ExecutionResult
            {
                Success = !(result is Exception),
                Result = (result is Exception) ? ((Exception)result).Message : result
            };
                       
            // Aborting has no branch, so a task ending in Aborting is recorded in Status but not
            // sent to the monitor.
            switch (_status)
            {
                case ExecutionComputationStatus.Aborted:
                    _progressMonitor.SetAborted(ExecutionId);
                    break;
                case ExecutionComputationStatus.Completed:
                    _progressMonitor.AddCompletionPercentage(ExecutionId, 1, executionResult);
                    break;
                case ExecutionComputationStatus.Running:
                    _progressMonitor.AddCompletionPercentage(ExecutionId, 0, executionResult);
                    break;
                case ExecutionComputationStatus.Failed:
                    _progressMonitor.AddFailurePercentage(ExecutionId, 1, result as Exception);
                    break;

            } 
 
        }

        protected void SendLog(TaskExecutionLogLevel level, string description)
        {
            _progressMonitor.OnExecutionLog(ExecutionId, level, description);
        }

        protected void SendLog(string level, string description)
        {
            TaskExecutionLogLevel executionLevel;
            try
            {
                // Matches the name case-insensitively. A null or unrecognised name makes
                // Enum.Parse throw, and the level falls back to Info.
                executionLevel = (TaskExecutionLogLevel)Enum.Parse(typeof(TaskExecutionLogLevel), level, true);
            }
            catch
            {
                executionLevel = TaskExecutionLogLevel.Info;
            }

            SendLog(executionLevel, description);
        }

        #endregion

        #region Implement non-public 



        protected void StartExecutionHeartbeat()
        {
            _heartbeatCancellationTokenSource = new CancellationTokenSource();
            // SendExecutionHeartbeat returns right after scheduling the first delay, so Run is not
            // blocked.
            SendExecutionHeartbeat(_heartbeatCancellationTokenSource.Token);
        }

        protected void StopExecutionHeartbeat()
        {
            _heartbeatCancellationTokenSource.Cancel();
            _heartbeatCancellationTokenSource.Dispose();
        }

        private void SendExecutionHeartbeat(CancellationToken cancToken)
        {
            // After each 5000 ms delay it sends a zero-progress update and schedules the next one.
            // The continuation is registered with the token, so after Cancel the chain ends
            // instead of sending another beat.
            System.Threading.Tasks.Task.Delay(5000, cancToken)
                .ContinueWith((t) => 
                {
                    _progressMonitor.AddCompletionPercentage(ExecutionId, 0, null);
                    SendExecutionHeartbeat(cancToken);
                }, cancToken);
        }

        #endregion
    }
}
