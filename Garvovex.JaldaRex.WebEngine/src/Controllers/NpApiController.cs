/*
 * Serves HTTP endpoints under npe/npapi that let a client download a report's NSQ file and
 * template, upload an edited NSQ, template and template tree, fetch connection cache files, and
 * run report previews. The outer ApiController only maps routes and forwards to the nested
 * NpApiReportController, which holds the session, authorization, file and on-demand services.
 * Downloads and cache fetches return multipart bodies with the fixed boundary
 * "----partboundary----". Upload and preview both read a multipart request that must hold exactly
 * three files: one ending in "nsq", a template, and "ttree.json". A preview is used in three
 * calls: launch returns a RequestId, info reports its status, and download returns the output and
 * then deletes the request.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using System.Xml;
using AutoMapper;
using HttpMultipartParser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Linq;
using Garvovex.JaldaRex.Common.Configuration;
using Garvovex.JaldaRex.Common.Model;
using Garvovex.JaldaRex.Common.Task;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.Repo.Utils;
using Garvovex.Printing.Trees;
using Garvovex.JaldaRex.WebEngine.Controllers.API;
using Garvovex.JaldaRex.WebEngine.Model;
using Report = Garvovex.JaldaRex.Repo.Model.Report;
using DataConnection = Garvovex.JaldaRex.Repo.Model.DataConnection;

namespace Garvovex.JaldaRex.WebEngine.Controllers
{
    /// <summary>
    /// Every route below is relative to this prefix, so the download route resolves to
    /// npe/npapi/reports/{id}/nsqAndTemplate.
    /// </summary>
    [RoutePrefix("npe/npapi")]
    public class NpApiController : ApiController
    {
        private readonly HttpHelper _httpHelper;
        /// <summary>
        /// The injected nested controller does the work for every endpoint of this class; the
        /// methods here only bind route values and the current Request.
        /// </summary>
        private readonly NpApiReportController _npApiReportController;
        private readonly IReportService _service;

        public NpApiController(NPLog logger, IReportService service, NpApiReportController npApiReportController,
            HttpHelper httpHelper)
        {
            _service = service;
            _npApiReportController = npApiReportController;
            _httpHelper = httpHelper;
        }

        /// <summary>
        /// No verb attribute is given, so Web API's naming convention makes this a GET because the
        /// method name starts with "Get".
        /// </summary>
        [Route("reports/{id}/nsqAndTemplate")]
        public MultiPartContentResult GetNsqAndTemplate(Guid id)
        {
            return _npApiReportController.GetNsqAndTemplate(id);
        }

        /// <summary>
        /// The same route as the download, but PUT; the upload result from the nested controller is
        /// passed to HttpHelper.WithErrorHandling along with the failure message built from the id.
        /// </summary>
        [Route("reports/{id}/nsqAndTemplate")]
        [HttpPut]
        public HttpResponseMessage UpdateNsqAndTemplate(Guid id)
        {
            return _httpHelper.WithErrorHandling(Request, $"The virtual NSQ for report with id {id} could not be updated", () => _npApiReportController.UpdateNsqAndTemplate(Request, id));
        }

        /// <summary>
        /// Bound as GET by name convention; it lists the id and LastCacheUpdate of each connection
        /// in the report's app so the client can decide which cache files to request.
        /// </summary>
        [Route("reports/{reportId}/cache")]
        public HttpResponseMessage GetConnectionCacheAllItems(Guid reportId)
        {
            return _npApiReportController.GetConnectionCacheAllItems(Request, reportId);
        }

        /// <summary>
        /// The body carries the connection ids whose cache files the client wants; the reply holds
        /// one multipart part per matching connection.
        /// </summary>
        [HttpPost, Route("reports/{reportId}/cache/items")]
        public MultiPartContentResult GetConnectionCacheItems(Guid reportId, CacheRequestForNpClient cacheRequestForNpClient)
        {
            return _npApiReportController.GetConnectionCacheItems(Request, reportId, cacheRequestForNpClient);
        }

        /// <summary>
        /// outputformat is a simple type, so Web API binds it from the query string, while the
        /// multipart body is read manually by the nested controller.
        /// </summary>
        [Route("reports/{reportId}/preview")]
        [HttpPost]
        public HttpResponseMessage LaunchReportPreview(Guid reportId, string outputformat)
        {
            return _npApiReportController.LaunchReportPreview(Request, reportId, outputformat);
        }

        /// <summary>
        /// Polled after LaunchReportPreview; the lookup uses requestId and the current user.
        /// </summary>
        [Route("reports/{reportId}/preview/{requestId}/info")]
        public HttpResponseMessage GetReportPreviewInfo(Guid reportId, Guid requestId)
        {
            return _npApiReportController.GetReportPreviewInfo(Request, requestId);
        }

        /// <summary>
        /// Returns the finished preview as a single multipart part; the nested method deletes the
        /// request after reading it.
        /// </summary>
        [Route("reports/{reportId}/preview/{requestId}/download")]
        public MultiPartContentResult GetReportPreview(Guid reportId, Guid requestId)
        {
            return _npApiReportController.GetReportPreview(Request, requestId);
        }

        /// <summary>
        /// Returns an empty HttpResponseMessage, whose default status is 200 OK, so a client can
        /// check that the endpoint answers.
        /// </summary>
        [HttpPost]
        [Route("ping")]
        public HttpResponseMessage Ping()
        {
            return new HttpResponseMessage();
        }

        /// <summary>
        /// Public nested class resolved through constructor injection; each public method matches
        /// one endpoint of the outer controller and opens its own session or helper scope.
        /// </summary>
        public class NpApiReportController
        {
            private readonly IAuthenticationService _authSvc;
            private readonly IAuthorizationService _authorizationService;
            private readonly IStringCipher _stringCipher;
            /// <summary>
            /// Turns a string into a Printing.ConnectionString; it is only handed on to
            /// NsqFileBuilder together with the cipher when the NSQ file is built.
            /// </summary>
            private readonly Func<string, Printing.ConnectionString> _connectionStringFactory;
            private readonly FileNameResolver _fileNameResolver;
            private readonly IFileService _fileService;
            private readonly HttpHelper _helper;
            private readonly NPLog _log;
            private readonly IMapper _mapper;
            private readonly IOnDemandService _onDemandService;
            private readonly IReportService _service;
            private readonly ISessionManager _sessionManager;
            private readonly IUserService _userService;
            /// <summary>
            /// GetNsqAndTemplate reads IncludeUserFiltersInLists from here to decide whether
            /// per-recipient filters go into the NSQ.
            /// </summary>
            private readonly Options _options;
            public NpApiReportController(NPLog logger, ISessionManager sessionManager, IMapper mapper, HttpHelper helper, IReportService service, IFileService fileService, IOnDemandService onDemandService, 
                FileNameResolver fileNameResolver, IAuthenticationService authenticationService, IAuthorizationService authorizationService, IStringCipher stringCipher, Func<string, Printing.ConnectionString> connectionStringFactory, Options options)
            {
                _log = logger;
                _sessionManager = sessionManager;
                _mapper = mapper;
                _helper = helper;
                _service = service;
                _fileService = fileService;
                _onDemandService = onDemandService;
                _authSvc = authenticationService;
                _authorizationService = authorizationService;
                _stringCipher = stringCipher;
                _connectionStringFactory = connectionStringFactory;
                _fileNameResolver = fileNameResolver;
                _options = options;
            }

            /// <summary>
            /// Runs in a ReadCommitted session: it checks that the report exists, checks Download
            /// permission on its app, builds an NSQ from the report plus the app's filters and
            /// connections, and returns it together with the stored template file. A missing report
            /// yields 500, a failed permission check 403, and a missing template file throws
            /// FileNotFoundException.
            /// </summary>
            public MultiPartContentResult GetNsqAndTemplate(Guid reportId)
            {
                MultiPartContentResult result = _sessionManager.WithSession(session =>
                {
                    Report report = _service.Get(reportId);
                    
                    if (report == null)
                        throw new HttpResponseException(HttpStatusCode.InternalServerError);

                    // session.Load can return an uninitialized proxy without querying, so the null
                    // check on _service.Get above is what turns an unknown id into an error
                    // response.
                    var reportdb = session.Load<Report>(reportId);
                    
                    try
                    {
                        // Any exception from the permission check, whatever its type, becomes 403
                        // Forbidden.
                        _authorizationService.CheckAppPermission(reportdb.App.Id, ActionSection.Reports, ActionName.Download);
                    }
                    catch (Exception)
                    {
                        throw new HttpResponseException(HttpStatusCode.Forbidden);
                    }

                    // Connections are limited to the report's app; the query only runs when ToList
                    // is called on it in the builder chain below.
                    var connections = session.Query<DataConnection>().Where(cn => cn.App.Id == reportdb.App.Id).Distinct();
                    var excludedFilterIds = new List<Guid>();

                    // When the option is false, every filter id that appears in FilterToRecipient,
                    // for any recipient, is excluded; when true the list stays empty and no filter
                    // is excluded.
                    if (_options.IncludeUserFiltersInLists == false)
                    {
                        excludedFilterIds = session.QueryOver<FilterToRecipient>().Select(ftr => ftr.Filter.Id).List<Guid>().ToList();
                    }

                    // The join fetch loads each filter's Fields in the same query instead of
                    // issuing one lazy load per filter while the builder reads them.
                    var filters = session.CreateCriteria<Filter>().Add(Restrictions.Eq("App.Id", reportdb.App.Id))
                            .Add(Restrictions.WhereNot<Filter>(f => f.Id.IsIn(excludedFilterIds)))
                            .SetFetchMode("Fields", FetchMode.Join).List<Filter>();

                    // The builder receives the report, then the filters, then the connections, and
                    // writes the finished NSQ into this in-memory stream.
                    var nsq = new MemoryStream();
                    new NsqFileBuilder(_stringCipher, _connectionStringFactory)
                            .AddReport(reportdb)
                            .AddFilters(filters.ToList())
                            .Add(connections.ToList())
                            .Write(nsq);

                    nsq.Seek(0, SeekOrigin.Begin);

                    // The part name uses the "N" Guid format, 32 hex digits without hyphens, so
                    // the file is named like "6f9619ff8b86d011b42d00c04fc964ff.nsq".
                    var nsqFile = new PartContent(nsq.ToArray(), $"nsq file for report with id {reportdb.Id.ToString("N")}", reportdb.Id.ToString("N") + ".nsq");
                    // The template is read by its stored file id; a null stream aborts the whole
                    // response with FileNotFoundException rather than sending the NSQ alone.
                    var templateFileStream = _fileService.Read(reportdb.TemplateFile.Id);
                    if (templateFileStream == null) throw new FileNotFoundException($"The template of report with id {reportId} could not be found int the server file system.");
                    using (templateFileStream)
                    {
                        var templateStream = new MemoryStream((int)templateFileStream.Length);
                        using (templateStream)
                        {
                            templateFileStream.CopyTo(templateStream);
                            templateStream.Seek(0, SeekOrigin.Begin);

                            // With no TemplateFormat the extension is empty, so the template part
                            // is named by the report id alone.
                            var ext = reportdb.TemplateFormat.HasValue ? reportdb.TemplateFormat.Value.ToFileExtensionWithDot() : "";
                            var templateFile = new PartContent(templateStream.ToArray(), $"template file for report with id {reportdb.Id.ToString("N")}", reportId.ToString("N") + ext);
                            // MemoryStream.ToArray copies the bytes, so both parts stay valid
                            // after the using blocks dispose the streams.
                            return new MultiPartContentResult(new[] {nsqFile, templateFile}, "----partboundary----");
                        }
                    }
                }, IsolationLevel.ReadCommitted);

                return result;
            }

            /// <summary>
            /// Rejects non-multipart bodies with 406, then parses the body in a continuation and
            /// blocks on task.Result. Exceptions thrown inside the continuation, including the
            /// HttpResponseExceptions, reach the caller wrapped in an AggregateException. On
            /// success it stores the new entities XML, template file and template tree on the
            /// report and returns the saved template's name, path and size.
            /// </summary>
            public UploadResultForNpClient UpdateNsqAndTemplate(HttpRequestMessage request, Guid reportId)
            {
                if (!request.Content.IsMimeMultipartContent())
                    throw new HttpResponseException(request.CreateResponse(HttpStatusCode.NotAcceptable, "This request is not properly formatted"));

                var task = request.Content.ReadAsStreamAsync().ContinueWith(t =>
                {
                    if (t.IsFaulted || t.IsCanceled)
                        throw new HttpResponseException(HttpStatusCode.InternalServerError);

                    MultipartFormDataParser provider;
                    try
                    {
                        provider = new MultipartFormDataParser(t.Result, Encoding.UTF8);
                    }
                    catch
                    {
                        throw new HttpResponseException(request.CreateResponse(HttpStatusCode.InternalServerError, "Invalid multipart content."));
                    }

                    // Exactly three file parts are required; any other count is answered with 500
                    // before any part is inspected.
                    if (provider.Files.Count != 3)
                        throw new HttpResponseException(request.CreateResponse(HttpStatusCode.InternalServerError, "Two files are required to be uploaded at a time."));

                    // List.Find takes the first part whose name ends in "nsq", compared without
                    // case; for parts "a.nsq", "t.docx" and "ttree.json", the template is
                    // "t.docx", the only one ending in neither "nsq" nor "json".
                    var nsqPart = provider.Files.Find(fp => fp.FileName.EndsWith("nsq", StringComparison.InvariantCultureIgnoreCase));

                    if (nsqPart == null)
                        throw new HttpResponseException(request.CreateResponse(HttpStatusCode.InternalServerError, "Two NSQ file part of the multipart content could not be found."));

                    var templatePart = provider.Files.Find(fp => !fp.FileName.EndsWith("nsq", StringComparison.InvariantCultureIgnoreCase) && !fp.FileName.EndsWith("json", StringComparison.InvariantCultureIgnoreCase));

                    if (templatePart == null)
                        throw new HttpResponseException(request.CreateResponse(HttpStatusCode.InternalServerError, "Two template file part of the multipart content could not be found."));

                    var templateTreePart = provider.Files.Find(fp => fp.FileName.Equals("ttree.json", StringComparison.InvariantCultureIgnoreCase));

                    if (templateTreePart == null)
                        throw new HttpResponseException(request.CreateResponse(HttpStatusCode.InternalServerError, "Two template tree file part of the multipart content could not be found."));

                    UploadResultForNpClient fileInfo = null;
                    // Everything that reads or changes the report runs inside one ReadCommitted
                    // session, after all three parts have been found.
                    _sessionManager.WithSession(() =>
                    {
                        var report = _service.Get(reportId);

                        if (report == null)
                            throw new HttpResponseException(request.CreateResponse(HttpStatusCode.InternalServerError, "Report not found."));

                        try
                        {
                            // Editing needs EditTemplate on the Report section of the report's
                            // app; any exception from the check becomes 403.
                            _authorizationService.CheckAppPermission(report.App.Id, ActionSection.Report, ActionName.EditTemplate);
                        }
                        catch (Exception)
                        {
                            throw new HttpResponseException(HttpStatusCode.Forbidden);
                        }

                        // ExtractEntitiesXml disposes the NSQ part's stream, so that part cannot
                        // be read again after this call.
                        var entitiesAsXml = ExtractEntitiesXml(nsqPart);
                        _service.UpdateEntitiesXml(report, entitiesAsXml);

                        var ext = report.TemplateFormat.HasValue ? report.TemplateFormat.Value.ToFileExtensionWithDot() : "";
                        // extWithoutDot is null when the report has no TemplateFormat, while ext
                        // is an empty string in the same case.
                        var extWithoutDot = report.TemplateFormat.HasValue ? report.TemplateFormat.Value.ToFileExtension() : null;
                        // The parser may leave the part's stream at its end, so it is rewound
                        // before being saved.
                        templatePart.Data.Seek(0, SeekOrigin.Begin);

                        // The stored file is named "template_" plus the report id in "N" format;
                        // its folder and file name come from FileNameResolver, the file name using
                        // the dotted extension.
                        var templateFile = _fileService.SaveOrUpdate(
                            string.Format("template_{0}", reportId.ToString("N")), extWithoutDot,
                            _fileNameResolver.GetReportTemplateFolder(report),
                            _fileNameResolver.GetReportTemplateFile(report, ext),
                            templatePart.Data);

                        // A null result from SaveOrUpdate is reported to the client as an empty
                        // upload.
                        if (templateFile == null)
                            throw new HttpResponseException(request.CreateResponse(HttpStatusCode.InternalServerError, "Uploaded template file is empty."));

                        report.TemplateFile = templateFile;

                        templateTreePart.Data.Seek(0, SeekOrigin.Begin);
                        // The whole tree stream is read as bytes and decoded as UTF-8 text; the
                        // JSON is stored as a string without being parsed here, and disposing the
                        // reader disposes the part's stream.
                        using (var reader = new BinaryReader(templateTreePart.Data))
                        {
                            var data = reader.ReadBytes((int)templateTreePart.Data.Length);
                            report.TemplateTree = Encoding.UTF8.GetString(data);
                        }

                        // fileInfo is assigned inside the session callback and returned after it
                        // completes, so the client sees the values of the file just saved.
                        fileInfo = new UploadResultForNpClient
                        {
                            Id = reportId.ToString("N"),
                            TemplateName = templateFile.FileName,
                            TemplatePath = templateFile.DiskFileName,
                            TemplateSize = templateFile.FileSize,
                        };
                    }, IsolationLevel.ReadCommitted);
                    return fileInfo;
                });
                return task.Result;
            }

            /// <summary>
            /// Parses the NSQ as XML and returns the OuterXml of the "Entities" property of the
            /// TNSCOfficeReport class, so the returned text includes the property element itself. A
            /// missing node or an XPath error is logged and raised as InvalidOperationException.
            /// </summary>
            private string ExtractEntitiesXml(FilePart part)
            {
                part.Data.Seek(0, SeekOrigin.Begin);
                XmlDocument doc;
                using (var nsqData = part.Data)
                {
                    doc = NsqUtils.OpenNsqAsXmlDocument(nsqData);
                }

                try
                {
                    // The "//" prefix searches the whole document, and SelectSingleNode returns
                    // the first match when several exist.
                    var entitiesNode = doc.SelectSingleNode("//class[@classname='TNSCOfficeReport']/properties/property[@name='Entities']");
                    if (entitiesNode == null)
                    {
                        _log.Error("Malformed NSQ. Entities node is empty.");
                        throw new InvalidOperationException("This request is not properly formatted");
                    }

                    return entitiesNode.OuterXml;
                }
                catch (System.Xml.XPath.XPathException ex)
                {
                    _log.Error("Malformed NSQ");
                    throw new InvalidOperationException("This request is not properly formatted");
                }       
            }

            /// <summary>
            /// Returns id and LastCacheUpdate for every connection in the report's app, or null
            /// when the app has none; the helper supplies the session and error handling.
            /// </summary>
            public HttpResponseMessage GetConnectionCacheAllItems(HttpRequestMessage request, Guid reportId)
            {
                return _helper.WithSessionErrorHandlingNoRemapping(request, "Connections not found", () =>
                {
                    var session = _sessionManager.GetCurrentSession();
                    var report = session.Load<Report>(reportId);

                    var candidateConnections = session.Query<DataConnection>()
                        .Where(cn => cn.App.Id == report.App.Id).Distinct();

                    // ToList runs the query first, so the projection into
                    // DataConnectionForNpClient happens in memory.
                    var connectionCacheInfo = candidateConnections.ToList().Select(c => new DataConnectionForNpClient
                    {
                        Id = c.Id,
                        LastCacheUpdate = c.LastCacheUpdate
                    }).ToList();

                    return connectionCacheInfo.Any() ? connectionCacheInfo.ToArray() : null;
                });

            }

            /// <summary>
            /// Returns one multipart part per connection that belongs to the report's app, has a
            /// LastCacheUpdate, and whose id is in the requested list. Requested ids that match no
            /// such connection are skipped without error; an empty match gives a multipart result
            /// with no parts.
            /// </summary>
            public MultiPartContentResult GetConnectionCacheItems(HttpRequestMessage request, Guid reportId, CacheRequestForNpClient cacheRequestForNpClient)
            {
                var result = _sessionManager.WithSession(session =>
                {
                    var report = session.Load<Report>(reportId);

                    Guid appId = report.App.Id;

                    var candidateConnections = session.QueryOver<DataConnection>()
                        .Where(cn => cn.App.Id == appId && cn.LastCacheUpdate != null)
                        .Where(Restrictions.In(Projections.Id(), cacheRequestForNpClient.Ids));

                    var partContents = new List<PartContent>();
                    foreach (var connection in candidateConnections.List<DataConnection>())
                    {
                        // One missing cache file throws FileNotFoundException and fails the whole
                        // response, including the connections already read.
                        var cachedFileStream = _fileService.Read(connection.CacheFile.Id);
                        if (cachedFileStream == null) throw new FileNotFoundException($"The cached file of report with id {reportId} for connection with id {connection.Id} could not be found int the server file system.");

                        using (cachedFileStream)
                        {
                            var cachedFile = new MemoryStream();
                            cachedFileStream.CopyTo(cachedFile);
                            cachedFile.Seek(0, SeekOrigin.Begin);

                            // Names look like "<report id
                            // N>.nsq.{6F9619FF-8B86-D011-B42D-00C04FC964FF}": the "B" format adds
                            // braces and hyphens, and ToUpperInvariant capitalizes the hex digits.
                            var url = $"{report.Id.ToString("N")}.nsq";
                            var fileName = $"{url}.{connection.Id.ToString("B").ToUpperInvariant()}";
                            var cacheFile = new PartContent(cachedFile.ToArray(), $"connection cached file for report with id {report.Id.ToString("N")} and connection with id {connection.Id.ToString("N")}", fileName);
                            partContents.Add(cacheFile);
                        }
                    }

                    return new MultiPartContentResult(partContents.ToArray(), "----partboundary----");
                }, IsolationLevel.ReadCommitted);

                return result;
            }

            /// <summary>
            /// Parses the output format, reads a three-part multipart body like
            /// UpdateNsqAndTemplate, checks Preview permission, deserializes the template tree, and
            /// queues a preview with the on-demand service. It returns the new RequestId that the
            /// client then polls with GetReportPreviewInfo.
            /// </summary>
            public HttpResponseMessage LaunchReportPreview(HttpRequestMessage request, Guid reportId, string outputFormat)
            {
                // The context ties the log entries below to the report, the current user and the
                // current request.
                var logContext = new NPLoggingContext
                {
                    ReportId = reportId,
                    UserId = _authSvc.GetCurrentUserId(),
                    WebEngineRequestId = _authSvc.GetCurrentUserRequestGuid()
                };

                ReportOutputFormatId outputFormatId;
                // Dots are removed, then the value is trimmed and uppercased, so ".pdf " becomes
                // "PDF" before Enum.TryParse looks for a matching ReportOutputFormatId name.
                if(!Enum.TryParse(outputFormat.Replace(".", "").Trim().ToUpperInvariant(), out outputFormatId))
                {
                    _log.ErrorFormat("Malformed output format: {0}", outputFormat, logContext);
                    throw new Exception("Malformed output format");
                }

                if (!request.Content.IsMimeMultipartContent())
                {
                    var ex = new HttpResponseException(request.CreateResponse(HttpStatusCode.NotAcceptable, "This request is not properly formatted"));
                    _log.ErrorFormat("Malformed output format: {0}", outputFormat, logContext);
                    throw ex;
                }

                var task = request.Content.ReadAsStreamAsync().ContinueWith(t =>
                {

                    if (t.IsFaulted || t.IsCanceled)
                        throw new HttpResponseException(HttpStatusCode.InternalServerError);

                    MultipartFormDataParser provider;
                    try
                    {
                        provider = new MultipartFormDataParser(t.Result, Encoding.UTF8);
                    }
                    catch(Exception ex)
                    {
                        _log.ErrorFormat("MultipartFormDataParser error: {0}", ex.Message);
                        throw new HttpResponseException(request.CreateResponse(HttpStatusCode.InternalServerError, "Invalid multipart content."));
                    }
                    // The same three-part rule as the upload, but here the failure is also logged.
                    if (provider.Files.Count != 3)
                    {
                        const string x = "MultipartFormDataParser error: 3 files are required to be uploaded at a time.";
                        _log.ErrorFormat(x);
                        throw new HttpResponseException(request.CreateResponse(HttpStatusCode.InternalServerError, x));
                    }

                    var nsqPart = provider.Files.Find(fp => fp.FileName.EndsWith("nsq", StringComparison.InvariantCultureIgnoreCase));

                    if (nsqPart == null)
                        throw new HttpResponseException(request.CreateResponse(HttpStatusCode.InternalServerError, "Two NSQ file part of the multipart content could not be found."));

                    var templatePart = provider.Files.Find(fp => !fp.FileName.EndsWith("nsq", StringComparison.InvariantCultureIgnoreCase) && !fp.FileName.EndsWith("json", StringComparison.InvariantCultureIgnoreCase));

                    if (templatePart == null)
                        throw new HttpResponseException(request.CreateResponse(HttpStatusCode.InternalServerError, "Two template file part of the multipart content could not be found."));

                    var templateTreePart = provider.Files.Find(fp => fp.FileName.Equals("ttree.json", StringComparison.InvariantCultureIgnoreCase));

                    if (templateTreePart == null)
                        throw new HttpResponseException(request.CreateResponse(HttpStatusCode.InternalServerError, "Two template tree file part of the multipart content could not be found."));

                    // The anonymous result returned from the delegate is what the helper turns
                    // into the HTTP response.
                    var response = _helper.WithSessionErrorHandlingNoRemapping(request, "Report not found", () =>
                    {
                        var report = _service.Get(reportId);

                        if (report == null)
                            throw new HttpResponseException(request.CreateResponse(HttpStatusCode.InternalServerError, "Report not found."));

                        try
                        {
                            _authorizationService.CheckAppPermission(report.App.Id, ActionSection.Reports, ActionName.Preview);
                        }
                        catch (Exception)
                        {
                            throw new HttpResponseException(HttpStatusCode.Forbidden);
                        }

                        templatePart.Data.Seek(0, SeekOrigin.Begin);
                        // The template stream is passed on as is, without being copied, after
                        // being rewound.
                        var templateStream = templatePart.Data;

                        templateTreePart.Data.Seek(0, SeekOrigin.Begin);
                        TemplateTree templateTree = null;
                        using (var reader = new BinaryReader(templateTreePart.Data))
                        {
                            var data = reader.ReadBytes((int)templateTreePart.Data.Length);
                            var jsonStream = Encoding.UTF8.GetString(data);
                            // TypeNameHandling.Auto lets "$type" properties choose concrete
                            // classes, and PreserveReferencesHandling.Objects resolves
                            // "$id"/"$ref" links, so shared nodes of the tree remain single
                            // objects.
                            JsonSerializerSettings settings = new JsonSerializerSettings
                            {
                                TypeNameHandling = TypeNameHandling.Auto,
                                ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
                                PreserveReferencesHandling = PreserveReferencesHandling.Objects
                            };
                            var templateTreeToken = JToken.Parse(jsonStream);
                            // The parsed token is checked before ToObject runs, so an unlisted
                            // "$type" throws JsonSerializationException before any object is
                            // created from the JSON.
                            EnsureTemplateTreeTypes(templateTreeToken);
                            templateTree = templateTreeToken.ToObject<TemplateTree>(JsonSerializer.Create(settings));
                        }

                        var userId = _authSvc.GetCurrentUserId();

                        // The request is created for the current user with source WebEngineNest;
                        // the returned id is the only handle the client gets for later status and
                        // download calls.
                        var requestId = _onDemandService.CreatePreviewRequest(userId, reportId, templateTree, 
                            templateStream, outputFormatId, 10, 
                            null, null, null, RequestSourceType.WebEngineNest);

                        var result = new PreviewResultForNpClient
                        {
                            RequestId = requestId
                        };

                        return result;
                    });

                    return response;
                });
                return task.Result;
            }

            /// <summary>
            /// Walks every descendant property named "$type" and throws JsonSerializationException
            /// when its value is not a string, cannot be resolved by Type.GetType, or fails
            /// IsTemplateTreeType. A root token that is not a container, such as a bare string,
            /// returns without any check.
            /// </summary>
            private static void EnsureTemplateTreeTypes(JToken token)
            {
                var container = token as JContainer;
                if (container == null) return;
                foreach (var property in container.Descendants().OfType<JProperty>().Where(p => p.Name == "$type"))
                {
                    var typeName = property.Value.Type == JTokenType.String ? (string)property.Value : null;
                    // Type.GetType with throwOnError false returns null for names it cannot
                    // resolve, and that null is rejected like a disallowed type.
                    var type = typeName == null ? null : Type.GetType(typeName, false);
                    if (type == null || !IsTemplateTreeType(type))
                        throw new JsonSerializationException($"Type '{typeName}' is not allowed in a template tree.");
                }
            }

            /// <summary>
            /// Accepts types from the TemplateTree assembly, primitives, enums, string, decimal,
            /// DateTime and Guid. Arrays are checked through their element type, and generic types
            /// need their definition from the tree assembly or from List&lt;&gt;'s assembly, with
            /// every type argument allowed as well. For example, List&lt;Node&gt; passes if Node is
            /// in the tree assembly, while List&lt;object&gt; fails because object matches none of
            /// the cases.
            /// </summary>
            private static bool IsTemplateTreeType(Type type)
            {
                var treeAssembly = typeof(TemplateTree).Assembly;
                if (type.IsArray)
                    return IsTemplateTreeType(type.GetElementType());
                if (type.IsGenericType)
                {
                    var definition = type.GetGenericTypeDefinition();
                    return (definition.Assembly == treeAssembly || definition.Assembly == typeof(List<>).Assembly)
                        && type.GetGenericArguments().All(IsTemplateTreeType);
                }
                return type.Assembly == treeAssembly || type.IsPrimitive || type.IsEnum || type == typeof(string)
                    || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(Guid);
            }

            /// <summary>
            /// The user id is read before the helper runs, and the status is looked up for that
            /// user and request; job.Status is mapped to the client's status values and
            /// ErrorMessage is passed through.
            /// </summary>
            public HttpResponseMessage GetReportPreviewInfo(HttpRequestMessage request, Guid requestId)
            {
                var userId = _authSvc.GetCurrentUserId();
                return _helper.WithErrorHandling(request, "requestId not found", () =>
                {
                    var job = _onDemandService.GetRequestStatus(userId, requestId);
                    var result = new PreviewInfoForNpClient
                    {
                        Status = job.Status.ToClientExtensionsStatus(),
                        RequestId = requestId,
                        Error = job.ErrorMessage
                    };
                    return result;
                });
            }

            /// <summary>
            /// Copies the finished output into memory, turning any failure to get or read the
            /// stream into 404 "Report not found". It then deletes the request in its own session
            /// and returns the output as one multipart part.
            /// </summary>
            public MultiPartContentResult GetReportPreview(HttpRequestMessage request, Guid requestId)
            {
                var userId = _authSvc.GetCurrentUserId();

                string fileName;
                var outputStream = new MemoryStream();
                try
                {
                    using (var stream = _onDemandService.GetReportStream(userId, requestId, false, out fileName))
                        stream.CopyTo(outputStream);
                }
                catch 
                {
                    throw new HttpResponseException(request.CreateResponse(HttpStatusCode.NotFound, "Report not found"));
                }

                outputStream.Seek(0, SeekOrigin.Begin);

                // fileName is assigned by GetReportStream's out parameter and becomes the part's
                // file name.
                var output = new PartContent(
                    outputStream.ToArray(),
                    $"preview report of request {requestId.ToString("N")}",
                    fileName);

                // The delete runs after the bytes are copied but before the response is returned,
                // so an exception here means the client gets no file even though it was read.
                _sessionManager.WithSession(() => _onDemandService.DeleteRequest(requestId), IsolationLevel.ReadCommitted);

                return new MultiPartContentResult(new[] { output }, "----partboundary----");
            }
        }
    }
}
