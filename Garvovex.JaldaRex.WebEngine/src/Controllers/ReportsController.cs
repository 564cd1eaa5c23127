/*
 * Serves the report endpoints under npe/reports: listing, filtering, create, update, delete,
 * lookup lists, export, a multi-step import and designer tokens. Most actions either hand the
 * request to one of three generic controllers built from the same report service, or wrap a single
 * service call in an HttpHelper method that runs it inside a session and turns failures into an
 * error response with the given message. The generic wrappers use the type arguments to map the
 * repository result onto a web model, while the NoRemapping variant returns the service result as
 * is. Import is split into actions that extract an uploaded file, match its connections and
 * filters, and confirm it, each mapping the posted web-model ReportImport onto the repository
 * model with AutoMapper first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Web.Http;
using AutoMapper;
using Garvovex.JaldaRex.Common.Model;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model.ImportExport;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.Repo.Service.Designer;
using Garvovex.JaldaRex.Repo.Service.ImportExport;
using Garvovex.JaldaRex.WebEngine.Controllers.API;
using Garvovex.JaldaRex.WebEngine.Model;
using Report = Garvovex.JaldaRex.WebEngine.Model.Report;
using ReportImport = Garvovex.JaldaRex.WebEngine.Model.ReportImport;

namespace Garvovex.JaldaRex.WebEngine.Controllers
{
    /// <summary>
    /// The class-level Authorize attribute applies to every action here, including those that do
    /// not repeat it.
    /// </summary>
    [RoutePrefix("npe/reports")]
    [Authorize]
    public class ReportsController : ApiController
    {
        private readonly HttpHelper _httpHelper;
        private readonly ICrudPagedController<Report, Repo.Model.Report> _crudController;
        private readonly IMapper _mapper;
        private readonly IReportService _service;
        private readonly IReportExportImportService _importService;
        private readonly IDataConnectionsMatchingService _connectionsMatchingService;
        private readonly IFiltersMatchingService _filtersMatchingService;
        private readonly ISessionManager _sessionManager;
        private readonly IDesignerTokenService _designerTokenService;
        private readonly TemplateEditArgs _templateEditArgs;
        private readonly IAuthenticationService _authenticationService;
        private readonly IAuthenticationHelperService _authenticationHelperService;

        /// <summary>
        /// Listing, filtering and subset actions return BareReport models, while single-report
        /// create, update, enable and delete go through _crudController with the full Report model.
        /// </summary>
        private readonly SubsetController<BareReport, Repo.Model.Report> _subsetController;
        private readonly CrudPagedController<BareReport, Repo.Model.Report> _bareController;

        /// <summary>
        /// Each of the three factories receives the same report service, so the generic controllers
        /// all read and write through one IReportService.
        /// </summary>
        public ReportsController(
            Common.Utils.NPLog logger,
            IMapper mapper,
            IReportService service,
            IReportExportImportService importService,
            IDataConnectionsMatchingService connectionsMatchingService,
            IFiltersMatchingService filtersMatchingService,
            CrudPagedController<BareReport, Repo.Model.Report>.Factory bareControllerFactory,
            CrudPagedController<Report, Repo.Model.Report>.Factory crudControllerFactory,
            SubsetController<BareReport, Repo.Model.Report>.Factory subsetControllerFactory,
            ISessionManager sessionManager,
            IDesignerTokenService designerTokenService,
            HttpHelper httpHelper,
            TemplateEditArgs templateEditArgs,
            IAuthenticationService authenticationService,
            IAuthenticationHelperService authenticationHelperService)
        {
            _mapper = mapper;
            _service = service;
            _importService = importService;
            _connectionsMatchingService = connectionsMatchingService;
            _filtersMatchingService = filtersMatchingService;
            _sessionManager = sessionManager;
            _designerTokenService = designerTokenService;
            _templateEditArgs = templateEditArgs;
            _authenticationService = authenticationService;
            _authenticationHelperService = authenticationHelperService;
            _bareController = bareControllerFactory(service);
            _crudController = crudControllerFactory(service);
            _subsetController = subsetControllerFactory(service);
            _httpHelper = httpHelper;
        }

        /// <summary>
        /// Case-insensitive match on the User-Agent header; for example a header containing
        /// "Trident/7.0; rv:11.0" matches through the first alternative, and any header containing
        /// "MSIE" or "Edge" also matches. The result is passed to the export service with the file
        /// request.
        /// </summary>
        private bool IsInternetExplorer()
        {
            return Regex.IsMatch(Request.Headers.UserAgent.ToString(), @"Trident/7.*rv:11|MSIE|Edge", RegexOptions.IgnoreCase);
        }

        [Route("")]
        [HttpGet]
        public HttpResponseMessage Get(int page, int count, string orderBy)
        {
            // Page, count and sort order are passed through unchanged to the generic paged
            // controller.
            return _bareController.Get(Request, page, count, orderBy);
        }

        [Route("types")]
        public HttpResponseMessage GetTypes()
        {
            // These lookup lists are wrapped only in error handling, with no session.
            return _httpHelper.WithErrorHandling(Request, "Item could not be found", ReportTypeExtension.GetReportTypes);
        }

        [Route("variables/dateformats")]
        public HttpResponseMessage GetDateVariableFormats()
        {
            return _httpHelper.WithErrorHandling(Request, "Item could not be found", DateVariableExtension.GetFormats);
        }

        [Route("variables/timeformats")]
        public HttpResponseMessage GetTimeVariableFormats()
        {
            return _httpHelper.WithErrorHandling(Request, "Item could not be found", TimeVariableExtension.GetFormats);
        }

        [Route("reportformats")]
        public HttpResponseMessage GetReportsWithAvailableOutputFormats()
        {
            // Loads page 0 with a count of 10000 and maps the repository DataPage onto a
            // PagedResponse of ReportWithAvailableOutputFormats, so reports beyond the first 10000
            // are not included.
            return _httpHelper.WithSessionAndErrorHandling<PagedResponse<ReportWithAvailableOutputFormats>, Repo.Model.DataPage<Repo.Model.Report>>(Request, "Item could not be found",
                () => _service.GetDataPage(0, 10000));
        }

        [Route("filter")]
        [HttpPost]
        public HttpResponseMessage Filter(FilterRequest filterRequest)
        {
            // Same paging as the plain list, with the posted filters added as an array.
            return _bareController.Get(Request, filterRequest.Page, filterRequest.Count, filterRequest.OrderBy,
                filterRequest.Filters.ToArray());
        }

        [Route("{id}")]
        public HttpResponseMessage Get(Guid id)
        {
            Report report;
            // The mapped view model is returned through the out parameter; it stays null when the
            // lookup fails, and the error response is then returned as built.
            var result = _httpHelper.WithSessionAndErrorHandling(Request, "Id not found", () => _service.Get(id), out report);
            if (report != null)
            {
                // Stays empty unless the current user is found to be a non-Windows user below.
                var user = string.Empty;
                // A Windows-authenticated user is sent an empty login name, so the designer gets
                // no email for that user.
                if (!_authenticationHelperService.WindowsAuthenticatedUsers.Contains(_authenticationService.GetCurrentUser().Id.ToString()))
                    user = _authenticationService.GetCurrentUser().Email;
                // Both the encoded edit arguments and the encoded login name are set on the
                // returned report model.
                report.TemplateEditArgs = _templateEditArgs.Encode(id);
                report.LoginUser = _templateEditArgs.EncodeTo64(user);
            }

            return result;
        }

        [HttpPost]
        [Route("")]
        [Authorize]
        public HttpResponseMessage Post(Report t)
        {
            return _crudController.Post(Request, t);
        }

        [HttpPost]
        [Route("notIds")]
        public HttpResponseMessage NotIds(FilterRequest filterRequest)
        {
            // Returns a page of reports whose ids are not in filterRequest.Ids, with the same
            // paging, ordering and filters as Filter.
            return _subsetController.NotIds(Request, filterRequest.Ids, filterRequest.Page, filterRequest.Count,
                filterRequest.OrderBy, filterRequest.Filters.ToArray());
        }

        [HttpPut]
        [Route("{id}")]
        [Authorize]
        public HttpResponseMessage Put(Guid id, Report viewModel)
        {
            return _crudController.Put(Request, id, viewModel);
        }

        [HttpPut]
        [Route("{id}/enable")]
        public HttpResponseMessage Enable(Guid id, Report viewModel)
        {
            // Only the Enabled flag is copied from the posted model (tv) onto the stored report
            // (td); every other posted field is ignored.
            return _crudController.ChangeAction(Request, id, viewModel, (tv, td) => td.Enabled = tv.Enabled);
        }

        [HttpDelete]
        [Route("{id}")]
        [Authorize]
        public HttpResponseMessage Delete(Guid id)
        {
            return _crudController.Delete(Request, id);
        }

        [HttpPost]
        [Route("checkduplicate/title")]
        [Authorize]
        public HttpResponseMessage CheckDuplicateTitle(Report viewModel)
        {
            // The report id, title and app id go to the service, and its answer is returned
            // without remapping.
            return _httpHelper.WithSessionErrorHandlingNoRemapping(Request, "Id not found",
                () => _service.IsTitleAvailable(viewModel.Id, viewModel.Title, viewModel.AppId));
        }

        [Route("{id}/export")]
        [HttpPost]
        public HttpActionResultWithErrorHandling<bool> ExportReport(Guid id, ReportExportFileRequest request)
        {
            // The export runs inside a read-committed session, and the wrapper turns any failure
            // into an error response.
            var actionResult = new HttpActionResultWithErrorHandling<bool>(
                Request,
                () => _sessionManager.WithSession(s =>
                    {
                        // The password is converted to a SecureString before it reaches the
                        // service, which hands back the file content and name through out
                        // parameters.
                        _importService.GetExportFileInfo(id, request.Password.ToSecureString(), IsInternetExplorer(), out var memory, out var fileName);
                        var fileInfo = new { Memory = memory, FileName = fileName };

                        // The stream is rewound so the file result sends it from the first byte; a
                        // stream that cannot seek is passed on at its current position.
                        if (fileInfo.Memory.CanSeek)
                        {
                            fileInfo.Memory.Seek(0, SeekOrigin.Begin);
                        }

                        return new FileResult(fileInfo.Memory, fileInfo.FileName);
                    },
                    IsolationLevel.ReadCommitted));

            return actionResult;
        }

        [Route("import")]
        [HttpPost]
        public HttpResponseMessage ExtractImportFileNewReport(ReportImportFileRequest request)
        {
            // Passing null as the report id extracts the file for a new report; the service result
            // is returned without mapping.
            return _httpHelper.WithSessionErrorHandlingNoRemapping(Request, "Report could not be imported",
                () => _importService.ExtractImportFile(request.FileId, request.Password.ToSecureString(), request.AppId, null));
        }

        [Route("{id}/import")]
        [HttpPost]
        public HttpResponseMessage ExtractImportFileReplaceReport(Guid id, ReportImportFileRequest request)
        {
            // Passing the route id extracts the file to replace that report, and the result is
            // mapped onto the web ReportImport model.
            return _httpHelper.WithSessionAndErrorHandling<ReportImport, Repo.Model.ImportExport.ReportImport>(Request, "Report could not be imported",
                () => _importService.ExtractImportFile(request.FileId, request.Password.ToSecureString(),
                    request.AppId, id));
        }


        [HttpPost]
        [Route("import/connections")]
        public HttpResponseMessage GetMatchingConnections(ReportImport import)
        {
            return _httpHelper.WithSessionAndErrorHandling<Dictionary<Guid, List<Model.DataConnection>>, Dictionary<Guid, List<Repo.Model.DataConnection>>>(Request, "Item could not be updated",
                () =>
                {
                    // The posted import is mapped onto the repository model before matching, and
                    // the result dictionary, keyed by Guid, is mapped back to web DataConnection
                    // lists.
                    var reportImport = _mapper.Map<Repo.Model.ImportExport.ReportImport>(import);
                    return _connectionsMatchingService.GetMatchingConnections(reportImport);
                });
        }

        [HttpPost]
        [Route("import/filters")]
        public HttpResponseMessage GetMatchingFilters(ReportImport import)
        {
            return _httpHelper.WithSessionAndErrorHandling<Dictionary<Guid, List<Model.FilterWithMatching>>, Dictionary<Guid, List<Repo.Model.ImportExport.FilterWithMatching>>>(Request, "Item could not be updated",
                () =>
                {
                    // Same mapping as for connections; the matched filter lists are mapped back
                    // onto web FilterWithMatching models.
                    var reportImport = _mapper.Map<Repo.Model.ImportExport.ReportImport>(import);
                    return _filtersMatchingService.GetMatchingFilters(reportImport);
                });
        }

        [Route("import/confirm")]
        [HttpPost]
        public HttpResponseMessage ConfirmImport(ReportImport import)
        {
            return _httpHelper.WithSessionAndErrorHandling<Report, Repo.Model.Report>(Request, "Item could not be updated",
                () =>
                {
                    // The import is committed through the service, and the saved repository report
                    // is mapped back onto a web Report.
                    var reportImport = _mapper.Map<Repo.Model.ImportExport.ReportImport>(import);
                    return _importService.Import(reportImport);
                });
        }

        [Route("{id}/designertoken")]
        [HttpPost]
        public HttpResponseMessage GetOneTimeToken(Guid id)
        {
            // A new designer token is issued for the report id and returned without remapping,
            // with an empty error message on failure.
            return _httpHelper.WithSessionErrorHandlingNoRemapping(Request, string.Empty, () => _designerTokenService.NewToken(id));
        }
    }
}
