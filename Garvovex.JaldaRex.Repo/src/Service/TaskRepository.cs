/*
 * Data access for scheduled task executions and on-demand report requests. TaskService looks up
 * tasks and executions, and saves or updates executions on the caller's current session.
 * OnDemandService creates report requests, checks app permissions and request authorship, and
 * records either the produced file or a failure on a request. It also serves the file for download
 * and sends preview or abort messages to the scheduler through its Rabbit topology. Most methods
 * need a current session from the session manager, while GetReportStream and GetRequestStatus open
 * their own through WithSession.
 */
namespace Garvovex.JaldaRex.Repo.Service
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security;
    using NHibernate;
    using NHibernate.Linq;
    using NHibernate.Criterion;

    using Garvovex.JaldaRex.Common.Messages;
    using Garvovex.JaldaRex.Common.Model;
    using Garvovex.JaldaRex.Repo.Model;
    using Garvovex.JaldaRex.Repo.Utils;
    using Garvovex.JaldaRex.Repo.Service.PermissionFilters;
    using Garvovex.JaldaRex.Common.Utils;
    using Garvovex.JaldaRex.Repo.Security;

    public class TaskService : BaseService, ITaskService
    {
        public TaskService(ISessionManager sessionManager) : base(sessionManager)
        {
        }

        public Task GetTaskByExecution(Guid executionId)
        {
            var session = GetSession();
            // Get returns null for an unknown id, so execution.Task then throws. That error, or
            // First finding no task, is rethrown as the "does not exist" exception with the
            // original as inner exception.
            try
            {
                var execution = session.Get<TaskExecution>(executionId);
                return session.Query<Task>().First(t => t.Id == execution.Task.Id);
            }
            catch (Exception ex)
            {
                throw new Exception($"Execution {executionId} does not exist", ex);
            }
        }

        public Task LoadTaskById(Guid taskId)
        {
            var session = GetSession();
            try
            {
                // Get returns null for an unknown id rather than throwing, so callers can receive
                // null. The catch only rewraps errors raised by the session itself.
                return session.Get<Task>(taskId);
            }
            catch (Exception ex)
            {
                throw new Exception($"Task {taskId} does not exist", ex);
            }
        }

        public void SaveTaskExecution(TaskExecution execution)
        {
            var session = GetSession();
            session.Save(execution);
        }

        public void UpdateTaskExecution(TaskExecution execution)
        {
            var session = GetSession();
            // Update attaches an execution that already exists to this session, whereas
            // SaveTaskExecution inserts a new one.
            session.Update(execution);
        }

        public TaskExecution GetTaskExecution(Guid executionId)
        {
            var session = GetSession();
            var execution = session.Get<TaskExecution>(executionId);
            // Unlike LoadTaskById, a missing execution becomes an exception instead of a null
            // result.
            if (execution == null)
                throw new Exception($"Execution {executionId} does not exist");

            return execution;
        }
    }

    public class OnDemandService : IOnDemandService
    {
        private readonly IAuthorizationService _authorizationService;
        private readonly FileNameResolver _fileNameResolver;
        private readonly IAuthenticationService _authenticationService;
        private readonly IFileService _fileService;
        private readonly ISessionManager _sessionManager;
        private readonly IStringCipher _stringCipher;
        private readonly ISchedulerRabbitTopology _rabbitTopology;
        private readonly IReportTypeService _reportTypeService;
        private readonly QueryUtils _queryUtils;
        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(OnDemandService));

        public OnDemandService(
            ISessionManager sessionManager,
            IFileService fileService,
            FileNameResolver fileNameResolver,
            IAuthenticationService authenticationService,
            IAuthorizationService authorizationService,
            QueryUtils queryUtils,
            IStringCipher stringCipher,
            ISchedulerRabbitTopology rabbitTopology,
            IReportTypeService reportTypeService)
        {
            _sessionManager = sessionManager;
            _fileService = fileService;
            _fileNameResolver = fileNameResolver;
            _authenticationService = authenticationService;
            _authorizationService = authorizationService;
            _queryUtils = queryUtils;
            _stringCipher = stringCipher;
            _rabbitTopology = rabbitTopology;
            _reportTypeService = reportTypeService;
        }

        public Guid CreatePreviewRequest(
            Guid userId,
            Guid reportId,
            Printing.Trees.TemplateTree templateTree,
            System.IO.Stream templateStream,
            ReportOutputFormatId outputFormatId,
            int priority,
            List<Guid> filterIds,
            Printing.Filters.FilterSequence selections,
            string initialBookmarkId,
            RequestSourceType sourceType = RequestSourceType.UI)
        {

            var session = _sessionManager.GetCurrentSession();
            var user = session.Load<User>(userId);
            var report = session.Get<Report>(reportId);
            // The app comes from the loaded report, so an unknown reportId leaves report null and
            // this line throws before any request is saved.
            _authorizationService.CheckAppPermission(userId, report.App.Id, ActionSection.App, ActionName.View,
                "User must have a permission to view this app");

            // Report2 reports use no template file, so only other report types must have a
            // TemplateFormat and have their template bytes copied below.
            if (report.ReportTypeId != ReportTypeId.Report2)
            {
                if (report.TemplateFormat == null)
                    throw new System.Exception("Report has no template associated");
            }

            var request = new OnDemandRequest()
            {
                Type = "Report",
                User = user,
                Title = report.Title,
                OutputFormat = outputFormatId,
                Report = report,
                RequestSourceType = sourceType
            };

            // Saving assigns request.Id, which the preview message then uses both as its own id
            // and as OnDemandRequestId.
            session.Save(request);

            byte[] templateFileBytes = null;
            if (report.ReportTypeId != ReportTypeId.Report2)
            {
                // A stream passed in by the caller stays the caller's to dispose. Only a stream
                // opened here from the file service is disposed in the finally block.
                bool ownsTemplateStream = false;
                if (templateStream == null)
                {
                    templateStream = _fileService.Read(report.TemplateFile.Id);
                    ownsTemplateStream = true;
                }

                try
                {
                    // Rewinds first so that a caller's stream already read to its end is still
                    // copied whole; this requires a seekable stream.
                    templateStream.Seek(0, System.IO.SeekOrigin.Begin);
                    using (var ms = new System.IO.MemoryStream())
                    {

                        templateStream.CopyTo(ms);
                        templateFileBytes = ms.ToArray();
                    }
                }
                finally
                {
                    if (ownsTemplateStream)
                        templateStream.Dispose();
                }
            }
            OnDemandPreviewRequest message = new OnDemandPreviewRequest(request.Id)
            {
                OnDemandRequestId = request.Id,
                Priority = priority,
                UserId = userId,
                ReportId = reportId,
                TemplateTree = templateTree,
                TemplateFile = templateFileBytes,
                OutputFormatId = outputFormatId,
                AdditionalFilters = filterIds,
                Selections = selections,
                InitialBookmarkId = initialBookmarkId,
                SourceType = sourceType,
                ReportTitle = report.Title
            };

            // The message is sent only once the surrounding transaction has committed, so the
            // scheduler never receives it for a request row that is uncommitted or rolled back.
            session.Transaction.RegisterSynchronization(new NHibernate.Transaction.AfterTransactionCompletes(committed =>
            {
                if (committed)
                    _rabbitTopology.SendRequestToScheduler(message);
            }));

            return request.Id;
        }

        public OnDemandRequest CreateOnDemandApiRequest(
            Guid userId, 
            Guid reportId, 
            ReportOutputFormatId outputFormatId, 
            List<Guid> filterIds, 
            Printing.Filters.FilterSequence selections, 
            string initialBookmarkId,
            RequestSourceType sourceType = RequestSourceType.API)
        {
            var session = _sessionManager.GetCurrentSession();

            var report = session.Get<Report>(reportId);
            // Rejects a missing report or an output format its type does not support. Report2
            // reports are checked against the formats for their entity's ObjectType, other types
            // against the type alone. Because && binds tighter than ||, each type test pairs only
            // with its own format check.
            if (report == null ||
                report.ReportTypeId == ReportTypeId.Report2 &&
                    !_reportTypeService.GetSupportedOutputFormats(report.ReportTypeId, report.IxroRaEntity.ObjectType).Contains(outputFormatId) ||
                report.ReportTypeId != ReportTypeId.Report2 &&
                    !_reportTypeService.GetSupportedOutputFormats(report.ReportTypeId).Contains(outputFormatId))
            {
                throw new ServiceException("Invalid report parameters", ServiceExceptionCode.MalformedParameters);
            }

            // This check receives no user id, so it is made for whoever the authorization service
            // treats as current, not necessarily userId.
            _authorizationService.CheckAppPermission(report.App.Id, ActionSection.OnDemand, ActionName.Create,
                                                     "User must have OnDemand create permission on this app");
            if (!report.OnDemandEnabled)
            {
                throw new ServiceException("On demand is not enabled for report",
                                           ServiceExceptionCode.OnDemandNotEnabled);
            }
            if (!report.Enabled)
            {
                throw new ServiceException("Report is disabled", ServiceExceptionCode.DisabledReport);
            }


            // Passing no tree or stream makes CreatePreviewRequest read the stored template
            // itself; these requests always get priority 10.
            var requestId = CreatePreviewRequest(userId, reportId, null, null, outputFormatId, 10, filterIds, selections, initialBookmarkId, sourceType);
            // Re-reads the saved request, which also applies the author check for the current
            // user.
            var request = GetRequestIfExists(requestId);

            return request;
        }

        public OnDemandRequest DeleteRequest(Guid requestId)
        {
            var session = _sessionManager.GetCurrentSession();
            var request = GetRequestIfExists(requestId);
            // GetRequestIfExists has already rejected unknown ids and other users' requests, so
            // only an existing request the current user may reach is deleted.
            session.Delete(request);

            SendAbortMessage(requestId); //if aborting needed

            return request;
        }

        private void SendAbortMessage(Guid onDemandRequestId)
        {
            // Unlike the preview message, the abort is sent immediately rather than after the
            // transaction commits.
            var message = new OnDemandRequestAbort(onDemandRequestId);
            _rabbitTopology.SendRequestToScheduler(message);
        }

        public System.IO.Stream GetReportStream(Guid userId, Guid requestId, bool compressed, out string fileName)
        {
            string reportName = null;
            string fileExtension = null;

            System.IO.FileStream stream = _sessionManager.WithSession(session =>
            {
                var request = session.Load<OnDemandRequest>(requestId);
                // isReadCrudOp is left false, so another user's request raises SecurityException
                // rather than a not-found error.
                CheckIfCurrentUserIsTheRequestAuthor(request.User.Id, userId);

                if (request.ResponseFile == null)
                    throw new System.IO.FileNotFoundException("Response file not found");

                if (compressed)
                {
                    throw new System.NotSupportedException("Compressed download is not supported");
                }
                else
                {
                    // Marks the request as downloaded. PublishReport and PublishRequestFailure set
                    // this flag back to false.
                    request.Downloaded = true;
                    reportName = request.ResponseFile.FileName;
                    fileExtension = request.ResponseFile.FileExtension;
                    return _fileService.Read(request.ResponseFile.Id);
                }

            }, System.Data.IsolationLevel.ReadCommitted);

            // Built after WithSession returns, from values captured inside it; for example, a name
            // normalized to Sales with extension pdf gives Sales.pdf.
            fileName = $"{reportName.NormalizeFileNameForDownload()}.{fileExtension}";

            return stream;
        }

        public void PublishRequestFailure(Guid requestId, string error)
        {
            var session = _sessionManager.GetCurrentSession();
            var request = session.Load<OnDemandRequest>(requestId);
            if (request != null)
            {
                // An aborted request keeps its Aborted status, so a late failure does not
                // overwrite it.
                if (!request.Status.Equals(TaskExecution.TaskExecutionStatus.Aborted))
                {
                    request.ErrorMessage = error;
                    request.Downloaded = false;
                    request.Status = TaskExecution.TaskExecutionStatus.Failed;
                    session.Save(request);
                }
            }
        }

        public OnDemandRequest AbortRequest(Guid requestId)
        {
            var session = _sessionManager.GetCurrentSession();
            var request = GetRequestIfExists(requestId);
            // PublishReport and PublishRequestFailure both leave a request in this status
            // unchanged.
            request.Status = TaskExecution.TaskExecutionStatus.Aborted;
            session.Save(request);

            SendAbortMessage(requestId);

            return request;
        }

        public OnDemandRequest GetRequestStatus(Guid userId, Guid requestId)
        {
            return _sessionManager.WithSession(session =>
            {
                var request = session.Load<OnDemandRequest>(requestId);

                CheckIfCurrentUserIsTheRequestAuthor(request.User.Id, userId);

                return request;
            }, System.Data.IsolationLevel.ReadCommitted);
        }

        private static void CheckIfCurrentUserIsTheRequestAuthor(Guid requestAuthorId, Guid userId, bool isReadCrudOp = false)
        {
            // With isReadCrudOp true, another user's request is reported as not found, so its
            // existence is not revealed. Otherwise access is denied outright.
            if (userId != requestAuthorId)
            {
                if(isReadCrudOp)
                {
                    throw new ServiceException("Not found", ServiceExceptionCode.ResourceNotFound);
                }

                throw new SecurityException("Access Denied");
            }
        }

        public OnDemandRequest GetRequestIfExists(Guid requestId, bool isReadCrudOp = false)
        {
            // Guid.Empty is rejected as malformed before any lookup.
            if (requestId == Guid.Empty)
                throw new ServiceException("Malformed Parameters", ServiceExceptionCode.MalformedParameters);

            var session = _sessionManager.GetCurrentSession();
            var request = session.Get<OnDemandRequest>(requestId);
            
            if (request == null)
                throw new ServiceException("Request not found", ServiceExceptionCode.ResourceNotFound);

            var currentUserId = _authenticationService.GetCurrentUserId();
            // The JaldaRexTaskIdentity user skips the author check and can read any request.
            if (currentUserId != JaldaRexTaskIdentity.User.Id)
            {
                CheckIfCurrentUserIsTheRequestAuthor(request.User.Id, currentUserId, isReadCrudOp);
            }

            return request;
        }

        public void PublishReport(Guid requestId, System.IO.Stream reportStream, string fileName, Common.Model.ReportFileExtensionId fileExtension)
        {
            var session = _sessionManager.GetCurrentSession();
            var request = session.Load<OnDemandRequest>(requestId);
            // A request that was aborted in the meantime gets no file saved.
            if (request == null || request.Status.Equals(TaskExecution.TaskExecutionStatus.Aborted))
                return;

            string folderPath = _fileNameResolver.GetOnDemandResultFolder();
            string filePath = _fileNameResolver.GetOnDemandResultFile(request);
            try
            {
                // The extension enum is stored as a lowercase string. The folder and file path
                // come from FileNameResolver for this request.
                var file = _fileService.SaveOrUpdate(fileName, fileExtension.ToLowerInvariantString(), folderPath, filePath, reportStream);
                request.ResponseFile = file;

                request.Downloaded = false;
                request.Status = TaskExecution.TaskExecutionStatus.Completed;
                session.Save(request);
            }
            catch (Exception ex)
            {
                // On a save error only ErrorMessage is set, and the request keeps its previous
                // status.
                _log.Error($"Error saving report for On-Demand request {request.Id}", ex, new NPLoggingContext() { RequestId = requestId });
                request.ErrorMessage = "Error creating report";
            }
        }

        public void Start()
        {
            
        }

        public DataPage<OnDemandRequest> GetDataList(int offset = 0, int limit = 50, IList<KeyValuePair<string, bool>> sort = null, Guid? appId = null, Guid? reportId = null, QueryFilter[] filters = null)
        {
            var session = _sessionManager.GetCurrentSession();

            var currentUserId = _authenticationService.GetCurrentUserId();
            var queryOver = session.QueryOver<OnDemandRequest>();
            // Results are always limited to the current user's own requests. appId and reportId
            // narrow them further.
            queryOver.Where(r => r.User.Id == currentUserId);
            if (appId.HasValue)
                queryOver.JoinQueryOver(odr => odr.Report).Where(rep => rep.App.Id == appId.Value);
            if (reportId.HasValue)
                queryOver.Where(odr => odr.Report.Id == reportId.Value);

            // QueryUtils applies paging, sorting and extra filters. With the defaults, up to 50
            // rows starting at offset 0 are returned.
            return _queryUtils.GetDataList<OnDemandRequest, OnDemandRequest>(queryOver, offset, limit, sort, filters, null);
        }
    }
}
