/*
 * Finds and removes data that has outlived its retention rules: published reports, on-demand
 * requests, task executions, files flagged as deleted, and expired content on a hub. CleanUp is
 * the entry point. It picks one of the Get*ToDelete queries to collect ids, then hands them to
 * DeleteItems, which chooses the per-item delete for that type. ExecuteBatchAction splits the ids
 * into sessions of _batchSize items and reports progress through the optional callback. Errors on
 * single items are written to the shared ResultLog and processing goes on, so the run's Success
 * flag reflects every logged error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Linq;
using Garvovex.JaldaRex.Common;
using Garvovex.JaldaRex.Common.Configuration;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Security;
using Garvovex.JaldaRex.Repo.Utils;
using log4net;
using System.Data;
using FluentNHibernate.Conventions;
using OnDemandRequest = Garvovex.JaldaRex.Repo.Model.OnDemandRequest;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class PeriodicCleanupService : BaseCrudService<FolderDestination>
    {
        #region Class members

        /// <summary>
        /// Number of ids handled per session in ExecuteBatchAction; a value of zero makes the
        /// DivRem there throw, and CleanUp reports that as an error.
        /// </summary>
        private readonly int _batchSize;
        /// <summary>
        /// Optional progress sink that receives values from 0 to 1, one after each batch and a
        /// final 1 when CleanUp finishes.
        /// </summary>
        private readonly Action<float> _callbackAction;
        private readonly IFileService _fileService;
        /// <summary>
        /// Age limits in days for completed and for aborted or faulted on-demand requests; with the
        /// default 0 the cutoff is the current moment.
        /// </summary>
        private readonly int _completedDaysToKeep;
        private readonly int _abortedDaysToKeep;

        private readonly HubPublishingService _hubPublishingService;
        private readonly IPublishedReportService _publishedReportService;
        private readonly IOnDemandService _onDemandService;
        /// <summary>
        /// Task executions whose LastUpdate is older than this span are removed; it comes from
        /// Options rather than from the constructor arguments.
        /// </summary>
        private readonly TimeSpan _executionsKeepPeriod;
        /// <summary>
        /// The four parameters match the constructor's non-service arguments, so a caller supplies
        /// only the run-specific values.
        /// </summary>
        public delegate PeriodicCleanupService Factory(int batchSize, Action<float> callbackAction, int completedDaysToKeep, int abortedDaysToKeep);

        #endregion

        #region Constructors

        public PeriodicCleanupService(ISessionManager sessionManager, int batchSize, Action<float> callbackAction, QueryUtils queryUtils, IAuthenticationService authenticationService, IFileService fileService, HubPublishingService hubPublishingService, IPublishedReportService publishedReportService, IOnDemandService onDemandService , Options options, int completedDaysToKeep = 0, int abortedDaysToKeep = 0) : base(sessionManager, queryUtils)
        {
            _batchSize = batchSize;
            _callbackAction = callbackAction;
            _fileService = fileService;
            _hubPublishingService = hubPublishingService;
            _publishedReportService = publishedReportService;
            _onDemandService = onDemandService;
            _completedDaysToKeep = completedDaysToKeep;
            _abortedDaysToKeep = abortedDaysToKeep;
            _executionsKeepPeriod = TimeSpan.FromDays( options.ExecutionsDaysToKeep );

            //Workaround to allow Hub Log to be sent correctly when running this task manually
            authenticationService.SetCurrentUser(JaldaRexTaskIdentity.User);
        }

        #endregion

        #region Public methods

        public ResultLog CleanUp(PeriodicCleanUpType type)
        {
            // Starts as failed so that a result is never reported as successful before the last
            // line recomputes it.
            var resultLog = new ResultLog { Success = false };
            try
            {
                IList<Guid> guids = new List<Guid>();
                if ( type == PeriodicCleanUpType.PublishedReports )
                {
                    guids = GetReportsToDelete();
                }
                else if (type == PeriodicCleanUpType.OnDemandRequests)
                {
                    guids = GetOnDemandRequestsToDelete();
                }
                else if (type == PeriodicCleanUpType.PublishedToHub)
                {
                    // A one-element list gets past the empty check in DeleteItems and makes
                    // totRecords 1; the hub branch never reads the list's contents.
                    guids = new List<Guid>() { Guid.Empty};
                }
                else if ( type == PeriodicCleanUpType.TaskExecutions )
                {
                    guids = GetTaskExecutionsToDelete();
                }
                else if ( type == PeriodicCleanUpType.Files )
                {
                    guids = GetFilesToDelete();
                }

                // The total is fixed before deletion so that each progress value is processed
                // items divided by this count.
                var totRecords = guids.Count;
                var recordCounter = 0;

                DeleteItems(type, guids, resultLog, totRecords, ref recordCounter);

                if (_callbackAction != null)
                {
                    // Sent even when nothing was deleted, so listeners always see completion.
                    _callbackAction(1f);
                }
                resultLog.WriteInfo("Published report clean-up completed succesfully.");
            }
            catch (Exception ex)
            {
                // Exceptions that escape the per-item handlers land here, for example from the
                // task execution branch, which has no handler of its own, or from a zero batch
                // size.
                resultLog.WriteError($"error:{ex.Message}\nstack tracke:{ex.StackTrace}");
            }

            // Per-item failures were only logged, so any error in the log, from any item, turns
            // the whole run into a failure.
            resultLog.Success = resultLog.Errors.Count == 0;
            return resultLog;
        }
        #endregion

        #region Private methods

        private void DeleteItems(PeriodicCleanUpType type, IList<Guid> guidsToDelete, ResultLog log, int totRecords, ref int recordCounter )
        {
            // Returning here means no session is opened and the progress callback is not called
            // for the batches.
            if (guidsToDelete == null || !guidsToDelete.Any())
            {
                log.WriteInfo("no items to delete");
                return;
            }

            // Tag used in the per-item info entries; the task execution branch writes no per-item
            // entries, so it leaves the tag empty.
            var entityType = "";
            if (type == PeriodicCleanUpType.PublishedReports)
            {
                entityType = "PUBLISHEDREPORT";
                ExecuteBatchAction( guidsToDelete,
                    ( s, id ) =>
                    {
                        try
                        {
                            // A missing row is logged as an error, which makes CleanUp report
                            // failure even though the other items are still processed.
                            var report = s.Get<PublishedReport>(id);
                            if (report == null)
                            {
                                log.WriteError($"PublishedReport with id {id.ToString("N")} does not exist in the database");
                            }
                            else
                            {
                                log.WriteInfo(entityType, id, "marked for deletion");
                                _publishedReportService.Delete(id);
                            }
                        }
                        catch (Exception ex)
                        {
                            log.WriteError(ex.GetErrorMessage());
                        }
                    }, totRecords, ref recordCounter );
            }
            else if (type == PeriodicCleanUpType.OnDemandRequests)
            {
                entityType = "ONDEMANDREQUEST";
                ExecuteBatchAction(guidsToDelete,
                    (s, id) =>
                    {
                        try
                        {
                            var report = s.Get<OnDemandRequest>(id);
                            if (report == null)
                            {
                                log.WriteError($"OnDemandRequest with id {id.ToString("N")} does not exist in the database");
                            }
                            else
                            {
                                log.WriteInfo(entityType, id, "marked for deletion");
                                _onDemandService.DeleteRequest(id);
                            }
                        }
                        catch (Exception ex)
                        {
                            log.WriteError(ex.GetErrorMessage());
                        }
                    }, totRecords, ref recordCounter);
            }
            else if (type == PeriodicCleanUpType.PublishedToHub)
            {
                entityType = "PUBLISHEDTOHUB";
                IList<Hub> hubs = new List<Hub>();
                // All hubs are loaded, but only the first one's address is used below; with no
                // hubs the branch ends with nothing logged.
                GetSessionManager().WithSession(s => { hubs = s.QueryOver<Hub>().List(); }, IsolationLevel.ReadCommitted );
                
                if (hubs.IsEmpty())
                {
                    return;
                }

                // A new Hub carrying just the address is passed, not the loaded entity.
                _hubPublishingService.CleanUpExpiredContent( new Hub { Address = hubs.First().Address } );
            }
            else if ( type == PeriodicCleanUpType.TaskExecutions ) 
            {
                // Logs are deleted before their execution because they point to it. An exception
                // here is not caught per item, so it ends the whole run.
                ExecuteBatchAction( guidsToDelete,
                    ( s, id ) =>
                    {
                        // Delete execution logs
                        var logs = s.QueryOver<TaskExecutionLog>()
                            .Where( teLog => teLog.TaskExecution.Id == id )
                            .List();
                        foreach ( var executionLog in logs )
                        {
                            s.Delete( executionLog );
                        }
                        // Delete execution
                        s.Delete( s.Get<TaskExecution>( id ) );
                    }, totRecords, ref recordCounter );
            }
            else if (type == PeriodicCleanUpType.Files)
            {
                entityType = "FILE";
                ExecuteBatchAction(guidsToDelete,
                (s, id) =>
                {
                    // The entity is loaded before the bulk delete because the file system step
                    // below still needs it after the row is gone.
                    var file = s.Get<File>(id);
                    if (file == null)
                    {
                        log.WriteError($"File with id {id.ToString("N")} does not exist in the database");
                    }
                    else
                    {
                        log.WriteInfo(entityType, id, "marked for deletion");
                        // HQL bulk delete runs straight against the database and returns the
                        // affected row count used below.
                        var rowsAffected = s.CreateQuery("delete File f where f.id = (:id)")
                            .SetGuid("id", id)
                            .ExecuteUpdate();

                        // Zero rows means nothing was deleted, so the file on disk is left in
                        // place.
                        if(rowsAffected <= 0)
                        {
                            log.WriteError($"File with id {id.ToString("N")} could not be deleted from the database");
                        }
                        else
                        {
                            string filePath = null;
                            try
                            {
                                // A file that is not on disk is logged only as info, so it does
                                // not count as a failure; an exception is logged as an error.
                                if(!_fileService.DeleteFromFileSystem(file, out filePath))
                                {
                                    log.WriteInfo($"File with id {id.ToString("N")} and path {filePath} could not be found in the file system.");
                                }
                            }
                            catch(Exception ex)
                            {
                                log.WriteError(ex.GetErrorMessage($"File with id {id} and path {filePath} could not be deleted from the file system"));
                            }                            
                        }                            
                    }
                }, totRecords, ref recordCounter);
            }
        }

        public IList<Guid> GetTaskExecutionsToDelete()
        {
            var executionsToDelete = new List<Guid>();
            GetSessionManager().WithSession( s =>
            {
                // Example: with ExecutionsDaysToKeep of 14 and now on the 20th, executions last
                // updated before the 6th are selected.
                var lastHeartbeatDeadline = DateTime.UtcNow.Subtract( _executionsKeepPeriod );
                var executions = s.Query<TaskExecution>()
                    .Where( e => e.LastUpdate < lastHeartbeatDeadline );
                executionsToDelete.AddRange( executions.ToList().Select( e => e.Id ) );
            }, IsolationLevel.ReadCommitted );
            return executionsToDelete;
        }

        public IList<Guid> GetFilesToDelete()
        {
            var filesToDelete = new List<Guid>();
            GetSessionManager().WithSession( s =>
            {
                // Only rows already flagged Deleted are selected; this step removes their rows and
                // files.
                var files = s.Query<File>().Where(f => f.Deleted);
                filesToDelete.AddRange(files.ToList().Select(f => f.Id));
            }, IsolationLevel.ReadCommitted );
            return filesToDelete;
        }

        public IList<Guid> GetReportsToDelete()
        {
            var reportsToDelete = new List<Guid>();
            GetSessionManager().WithSession( s =>
            {
                // The cutoff uses the database server's own clock, the same one that sets
                // LastUpdate values.
                var serverNow = s.CreateSQLQuery("select LOCALTIMESTAMP").UniqueResult<DateTime>();

                var publishReportTasks = s.QueryOver<WebDestination>()
                    .JoinQueryOver(w => w.PublishReportTask)
                    .Select(w => w.PublishReportTask)
                    .List<PublishReportTask>();

                foreach (var publishReportTask in publishReportTasks)
                {
                    var webDestination = publishReportTask.GetWebDestination();

                    var keepPreviousNReports = webDestination.KeepPreviousNReports;

                    // A null KeepPreviousNDays counts as 0, so the cutoff is server time itself;
                    // with 7 and server time on the 10th it is the 3rd.
                    var keepPreviousNDaysDate = serverNow.Subtract( new TimeSpan( webDestination.KeepPreviousNDays ?? 0, 0, 0, 0 ) );

                    IEnumerable<Guid> publishedReportToKeep = null;
                    if (keepPreviousNReports.HasValue)
                    {
                        // The rank() query numbers each task, user and report group newest first
                        // and returns the ids ranked after the first num. It is not filtered by
                        // task, and the intersection below restricts it to the current task.
                        const string queryString = 
                            @"SELECT id FROM 
                            (SELECT id, rank() OVER (PARTITION BY task_id,user_id,report_id ORDER BY last_update DESC) AS pos FROM published_report)
                        as q
                        where pos > :num";

                        publishedReportToKeep = s.CreateSQLQuery(queryString)
                            .SetInt32("num", keepPreviousNReports.Value)
                            .Future<Guid>();
                    }

                    // Reports of this task last updated before the day cutoff.
                    var allPublishedReport = s.QueryOver<PublishedReport>()
                        .Where(p => p.TaskId == publishReportTask.Id)
                        .And(p => p.LastUpdate < keepPreviousNDaysDate)
                        .Select(p => p.Id);

                    var allPublishedReportGuids = allPublishedReport.List<Guid>();

                    var publishedReportToKeepGuids = publishedReportToKeep != null ? publishedReportToKeep.ToList() : null;

                    // With a count limit, a report is deleted only if it is both older than the
                    // day cutoff and outside the newest N. Example: N = 2 and three old reports
                    // keeps the newest two. Without a limit, every report past the day cutoff is
                    // deleted.
                    var intersection = publishedReportToKeepGuids != null ? allPublishedReportGuids.Intersect(publishedReportToKeepGuids) : allPublishedReportGuids;

                    reportsToDelete.AddRange(intersection);
                }
            }, IsolationLevel.ReadCommitted );
            return reportsToDelete;
        }

        public IList<Guid> GetOnDemandRequestsToDelete()
        {
            var requestsToDelete = new List<Guid>();
            GetSessionManager().WithSession(s =>
            {
                // Both values come from the application clock in UTC, unlike the report query,
                // which reads the database clock.
                var now = NodaTime.Instant.FromDateTimeUtc( DateTime.Now.ToUniversalTime() );
                var serverNow = now.ToDateTimeUtc();

                // Example: with 30 days kept and now on 31 March, completed requests created
                // before 1 March are selected.
                var completedEarliestDate = serverNow.Subtract(new TimeSpan(_completedDaysToKeep, 0, 0, 0));
                var abortedEarliestDate = serverNow.Subtract(new TimeSpan(_abortedDaysToKeep, 0, 0, 0));

                // Faulted requests share the aborted age limit; requests in any other status are
                // never selected.
                var requests = s.QueryOver<OnDemandRequest>()
                    .Where(o => (
                        ((int)o.Status == (int)OnDemandRequestStatus.Completed && o.Created < completedEarliestDate)
                        ||
                        ((int)o.Status == (int)OnDemandRequestStatus.Aborted && o.Created < abortedEarliestDate)
                        ||
                        ((int)o.Status == (int)OnDemandRequestStatus.Faulted && o.Created < abortedEarliestDate)
                    ))
                    .Select(p => p.Id);

                requestsToDelete.AddRange( requests.List<Guid>() );
            }, IsolationLevel.ReadCommitted );
            return requestsToDelete;
        }

        private void ExecuteBatchAction<T>(IList<T> records, Action<ISession, T> action, int totRecords, ref int recordCounter)
        {
            if (records == null || !records.Any())
            {
                return;
            }
            // Example: 250 records and batch size 100 give 2 with remainder 50, and the loop runs
            // i = 0..2 over [0,100), [100,200) and [200,250).
            var takeNumber = Math.DivRem(records.Count, _batchSize, out var remainder);
            for (var i = 0; i <= takeNumber; i++)
            {
                var min = _batchSize * i;
                var max = Math.Min(_batchSize * (i + 1), records.Count);

                var processedCount = 0;
                // Each batch gets its own session, so an error in one batch does not undo batches
                // already finished.
                GetSessionManager().WithSession(s =>
                {
                    for (var j = min; j < max; j++)
                    {
                        action(s, records[j]);
                        processedCount++;
                    }

                    return true;
                }, IsolationLevel.ReadCommitted);

                // The counter is passed by ref, so the caller's count matches the progress
                // reported. With the example above the callback gets 0.4, 0.8 and 1.0.
                recordCounter += processedCount;
                if (_callbackAction != null)
                {
                    _callbackAction((float)recordCounter / (float)totRecords);
                }
            }
        }
        #endregion
    }
}
