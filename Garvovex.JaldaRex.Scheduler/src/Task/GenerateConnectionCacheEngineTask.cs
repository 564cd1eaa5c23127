/*
 * Generates the metadata cache for one data connection as a scheduled engine task, in two phases.
 * RunInternal finds the task's newest execution and kills older unfinished ones. It exits unless
 * the current execution is that newest one and is not aborted. Otherwise it locks the connection
 * row, clears its stored cache, fields, variables and entities, marks it Generating and submits a
 * metadata request. The nested handler later receives the outcome and stores the cache and
 * metadata or an error, Aborted or NeverGenerated status. Both phases lock the same connection row
 * and rank executions the same way, so they agree on which execution is current.
 */
using System;
using Action = System.Action;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using CommandLine;
using NHibernate;
using NHibernate.Linq;
using Garvovex.JaldaRex.Common.Scheduler;
using Garvovex.JaldaRex.Common.Task;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.Printing;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;

namespace Garvovex.JaldaRex.Scheduler.Task
{
    /// <summary>
    /// Engine task that implements the generateCache interactive action for connections
    /// </summary>
    /// <seealso cref="Garvovex.JaldaRex.Common.Task.BaseEngineTask{Garvovex.JaldaRex.Common.Task.GenerateConnectionCacheTaskConfig}" />
    [AllowedExecutionLocations(TaskLocation.Local)]
    public class GenerateConnectionCacheEngineTask : BaseEngineTask<GenerateConnectionCacheTaskConfig>
    {
        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(GenerateConnectionCacheEngineTask));

        /// <summary>
        /// Sent as MaxPerFieldPrefetchedValues; a field whose reported ValuesCount exceeds the
        /// values actually returned is later stored with IsFullyCached false.
        /// </summary>
        private const int MaxValuesPerField = 1000;

        private readonly Options _options;
        private readonly IDataConnectionService _connectionService;
        private readonly IContentRequestService _contentRequestService;
        private readonly ISessionManager _sessionManager;
        private readonly ITaskExecutionService _taskExecutionService;

        private readonly ITaskExecutionProgressService _progressService;

        public GenerateConnectionCacheEngineTask(Options options,
            IDataConnectionService connectionService,
            ISessionManager sessionManager,
            IContentRequestService contentRequestService,
            ITaskExecutionService taskExecutionService,
            ITaskExecutionProgressService progressService)
        {
            // Only options is checked here; the other dependencies are stored as given.
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            _options = options;
            _connectionService = connectionService;
            _sessionManager = sessionManager;
            _contentRequestService = contentRequestService;
            _taskExecutionService = taskExecutionService;
            _progressService = progressService;
        }

        #region Overrides of BaseEngineTask

        public override ExecutionComputationStatus RunInternal()
        {
            _log.InfoFormat("Generating cache for connection {0}", Config.ConnectionId, new NPLoggingContext
            {
                ConnectionId = Config.ConnectionId,
                TaskId = Config.TaskId,
                ExecutionId = ExecutionId
            });

            var connectionId = Config.ConnectionId;

            var executionsToAbortIds = new List<Guid>();
            // Get the latest execution and the other pending ones
            var execution = _sessionManager.WithStatelessSession(session =>
            {
                // Newest first, with Id as tie-breaker so executions created at the same instant
                // still rank the same on every query; OnResponse repeats this exact ordering.
                var executions =
                    session.Query<TaskExecution>()
                        .Where(ex => ex.Task.Id == Config.TaskId)
                        .OrderByDescending(ex => ex.Created).ThenBy(ex => ex.Id);

                // Skip(1) leaves the newest execution out, and the filter drops this execution and
                // any that already completed. ToList and the First below each run the query in the
                // same stateless session.
                executionsToAbortIds = executions.Skip(1)
                    .Where(ex => ex.Id != ExecutionId && ex.Completed == null)
                    .Select(ex => ex.Id).ToList();

                // First throws if the task has no executions at all.
                return executions.First();
            }, System.Data.IsolationLevel.ReadCommitted);
            // abort all other executions that are not completed
            if (executionsToAbortIds.Any())
            {
                // Each kill runs in its own session, so one failing kill does not undo the others;
                // failures are only logged as warnings and the run continues.
                executionsToAbortIds.ForEach(id =>
                {
                    try
                    {
                        _sessionManager.WithSession(() => _taskExecutionService.Kill(id), System.Data.IsolationLevel.ReadCommitted);
                    }
                    catch (Exception e)
                    {
                        _log.Warn(e.GetErrorMessage($"Error trying to abort execution {id}", true), null);
                    }
                });
            }

            // Exit if this execution is different from the last one or it was deleted
            if (execution.Id != ExecutionId || execution.Status == TaskExecution.TaskExecutionStatus.Aborted)
                return ExecutionComputationStatus.Aborted;

            // Assigned inside the session below and read after it when building the request.
            DataConnection connection = null;

            _sessionManager.WithSession(session =>
            {
                // LockMode.Upgrade holds a row lock on the connection until this session's
                // transaction ends, so the clearing below cannot interleave with a response being
                // saved in OnResponse.
                connection = session.Get<DataConnection>(connectionId, LockMode.Upgrade);

                // Old cache and metadata are replaced with an empty stream and empty lists, so
                // nothing from an earlier generation is left while the new one runs.
                _connectionService.DeleteCacheStream(connectionId);
                _connectionService.SaveConnectionFields(connectionId, new List<DataConnectionField>());
                _connectionService.SaveConnectionVariables(connectionId, new List<IxroRaVariable>());
                _connectionService.SaveConnectionEntities(connectionId, new List<IxroRaEntity>());

                _connectionService.UpdateCacheStatus(connectionId, DataConnection.CacheStatusEnum.Generating, "");

            }, System.Data.IsolationLevel.ReadCommitted);

            // Normalize the task priority on an integer 0-10 scale for the pipeline (it currently goes to several thousands)
            var priority = (int)Math.Max(0,
                Math.Min(10,
                    Math.Round(execution.Priority / 100.0f)));

            // The same span is used twice: as MaxRequestDuration and, added to the current UTC
            // time, as the AbsoluteTimeout deadline.
            var timeout = TimeSpan.FromMinutes(_options.GenerateCacheTimeoutInMinutes);

            // Priority was scaled by 1/100, rounded and clamped to 0-10 above. For example, 430
            // becomes 4.3 and then 4, 2340 becomes 23.4 and is capped at 10, and a negative value
            // becomes 0.
            var contentRequest = new IxroRaDocumentMetadataRequest(connectionId, connection.ConnectionString, ExecutionId)
            {
                Priority = priority,
                MaxRequestDuration = timeout,
                AbsoluteTimeout = DateTime.UtcNow.Add(timeout),
                MaxPerFieldPrefetchedValues = MaxValuesPerField,
                LastDocumentReloadTimestamp = connection.LastDocumentReloadTimestamp,
                LastMetadataReloadTimestamp = connection.LastMetaDataReloadTimestamp,
                ExpectedNavigatorTimestamp = DateTime.UtcNow,
            };

            // The outcome is not returned here; it arrives through the handler's OnResponse,
            // OnError, OnTimeout or OnTerminate. The handler is given this ExecutionId for its
            // progress reporting.
            _contentRequestService.Process(contentRequest, new CacheGenerationResponseHandler(_sessionManager, _connectionService, ExecutionId, _progressService));

            var message = $"Cache generation started on connection {connectionId}";
            //Log that execution was scheduled
            _progressService.OnExecutionLog(ExecutionId, TaskExecutionLogLevel.Info, message);

            // Running tells the scheduler the task is not finished; the handler reports completion
            // or failure through the progress service.
            return ExecutionComputationStatus.Running;
        }


        /// <summary>
        /// Handles the outcome of one metadata request. It persists results or error status for the
        /// connection and reports progress for the execution it was created with.
        /// </summary>
        private class CacheGenerationResponseHandler : IContentResponseHandler, IContentTimeoutHandler
        {
            private readonly IDataConnectionService _connectionService;
            private readonly Guid _executionId;
            private readonly ISessionManager _sessionManager;
            private readonly ITaskExecutionProgressService _progressService;

            public CacheGenerationResponseHandler(
                ISessionManager sessionManager,
                IDataConnectionService connectionService,
                Guid executionId,
                ITaskExecutionProgressService progressService)
            {
                _sessionManager = sessionManager;
                _connectionService = connectionService;
                _executionId = executionId;
                _progressService = progressService;
            }

            public void OnResponse(IContentRequest request, IContentResponse response)
            {
                // The cast assumes the response answers the metadata request built in RunInternal
                // and throws InvalidCastException otherwise.
                var resp = (IxroRaDocumentMetadataResponse)response;
                var connectionId = resp.ConnectionId;

                // The lambda returns either null or a deferred action. The progress logging is
                // therefore run only after the session's transaction has finished, and only on
                // success.
                var action = _sessionManager.WithSession<Action>(session =>
                {
                    // Takes the same row lock as RunInternal, so saving a response waits for any
                    // concurrent clearing of this connection to commit.
                    session.Get<DataConnection>(connectionId, LockMode.Upgrade);
                    // check if this execution is still valid
                    var execution = session.Get<TaskExecution>(request.ExecutionId);
                    // Finds the task's newest execution with the same ordering as RunInternal, so
                    // a response from a run that has been superseded can be detected.
                    var executionId = session.Query<TaskExecution>()
                        .Where(e => e.Task.Id == execution.Task.Id)
                        .OrderByDescending(e => e.Created).ThenBy(e => e.Id).Select(e => e.Id).First();

                    if (execution.Id != executionId || execution.Status == TaskExecution.TaskExecutionStatus.Aborted)
                    {
                        // A superseded or aborted execution's results are discarded; returning
                        // null also skips the completion log and progress update.
                        OnExecutionAlreadyAborted(session, execution, connectionId, executionId);
                        return null;
                    }
                    // A null cache is stored as an empty stream rather than skipped.
                    var metadataBytes = resp.Cache ?? new byte[] { };
                    using (var cacheStream = new MemoryStream(metadataBytes))
                    {
                        cacheStream.Seek(0, SeekOrigin.Begin);
                        // Status and stream are written in the same transaction, so Generated is
                        // committed together with the cache data.
                        _connectionService.UpdateCacheStatus(connectionId, DataConnection.CacheStatusEnum.Generated, "");
                        _connectionService.SaveCacheStream(connectionId, cacheStream);
                    }
                    _connectionService.SaveConnectionFields(connectionId,
                        resp.Metadata.Fields.Select(f =>
                        {
                            // IsFullyCached compares the reported total with the values delivered.
                            // For example, ValuesCount 1500 with 1000 prefetched values gives
                            // false, while 40 of 40 gives true.
                            var cnField = new DataConnectionField
                            {
                                QvName = f.Name,
                                QvId = f.Id,
                                IsSystem = f.IsSystem,
                                IsFullyCached = f.ValuesCount == f.Values.Count,
                                ValuesCount = f.ValuesCount
                            };
                            f.Values.ForEach(v =>
                            {
                                cnField.Add(new DataConnectionFieldValue
                                {
                                    DisplayValue = v.DisplayValue,
                                    NumericValue = v.NumericValue
                                });
                            });
                            return cnField;
                        }).ToList());

                    _connectionService.SaveConnectionVariables(connectionId,
                        resp.Metadata.Variables.Select(v => new IxroRaVariable
                        {
                            Name = v.Name,
                            IsSystem = v.IsSystem
                        }).ToList());

                    _connectionService.SaveConnectionEntities(connectionId,
                        resp.Metadata.Objects.Select(o => new IxroRaEntity
                        {
                            Name = o.Name,
                            ObjectType = o.Type,
                            QvId = o.Id
                        }).ToList());

                    // Built here and invoked by OnResponse after WithSession returns, so a failed
                    // save never logs a finished generation.
                    return () =>
                    {
                        var message = $"Cache generation finished on connection {connectionId}";
                        _progressService.OnExecutionLog(_executionId, TaskExecutionLogLevel.Info, message);

                        //log succesful data recollection and send intermediate completed progress
                        _progressService.AddCompletionPercentage(_executionId, 1.0f, null, 0.0002f);
                    };
                    
                }, System.Data.IsolationLevel.ReadCommitted);

                if (action != null)
                {
                    action();
                }


            }

            /// <summary>
            /// lastExecutionId is the task's newest execution. If a newer execution exists, nothing
            /// is written here, because that newer run owns the connection's cache status. Only
            /// when this execution is still the newest but marked Aborted is the status set to
            /// Aborted.
            /// </summary>
            private void OnExecutionAlreadyAborted(ISession session, TaskExecution execution, Guid connectionId, Guid lastExecutionId)
            {
                //This situation happens when the user deletes or edits the task and thus aborts the current
                //connection execution, but the cache generation itself completes a little later and then we 
                //have to check if the execution that generated this response has completed correctly.

                //If the execution was aborted (normal situation) nothing should be done, because the execution
                //will have set the status to aborted in the database.
               
                //Otherwise the status will still be CacheGenerating and we should set the data as removed.
                
                //Either way all data extracted on this ``dead'' execution will be discarded

                if (lastExecutionId == execution.Id)
                {
                    _connectionService.UpdateCacheStatus(connectionId, DataConnection.CacheStatusEnum.Aborted, "Reload request has been aborted by user. Data has been discarded.");
                }
            }

            /// <summary>
            /// Resets the connection to NeverGenerated with a null message, then marks the
            /// execution aborted outside the session.
            /// </summary>
            public void OnTerminate(IContentRequest request)
            {
                _sessionManager.WithSession(() =>
                {
                    var connectionId = request.ConnectionId;
                    _connectionService.UpdateCacheStatus(connectionId, DataConnection.CacheStatusEnum.NeverGenerated, null);
                }, System.Data.IsolationLevel.ReadCommitted);

                _progressService.SetAborted(_executionId);
            }

            /// <summary>
            /// The exception message becomes the connection's status text; the execution is logged
            /// and advanced with a full failure percentage carrying the exception.
            /// </summary>
            public void OnError(IContentRequest request, Exception exception)
            {
                Action sessionAction = () =>
                {
                    var connectionId = request.ConnectionId;
                    _connectionService.UpdateCacheStatus(connectionId, DataConnection.CacheStatusEnum.Error, exception.Message);
                };

                _sessionManager.WithSession(sessionAction, System.Data.IsolationLevel.ReadCommitted);

                _progressService.OnExecutionLog(_executionId, TaskExecutionLogLevel.Error, $"Cache generation failed: {exception.Message}. Check logs for details.");

                _progressService.AddFailurePercentage(_executionId, 1.0f, exception, 0.0002f);
            }

            /// <summary>
            /// Records the plain text "Timeout" as the status message and builds a new exception
            /// only to pass a cause to AddFailurePercentage.
            /// </summary>
            public void OnTimeout(IContentRequest request)
            {
                Action sessionAction = () =>
                {
                    var connectionId = request.ConnectionId;
                    _connectionService.UpdateCacheStatus(connectionId, DataConnection.CacheStatusEnum.Error, "Timeout");
                };

                _sessionManager.WithSession(sessionAction, System.Data.IsolationLevel.ReadCommitted);

                _progressService.OnExecutionLog(_executionId, TaskExecutionLogLevel.Error, $"Cache generation timed out");

                _progressService.AddFailurePercentage(_executionId, 1.0f, new Exception("Cache generation timed out"), 0.0002f);
            }
        }

        #endregion

    }
}
