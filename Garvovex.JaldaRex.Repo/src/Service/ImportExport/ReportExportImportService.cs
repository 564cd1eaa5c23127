/*
 * Exports a report as a zip archive that holds its template file under a "templates" folder and a
 * camel-cased JSON metadata entry, optionally AES-256 encrypted with a caller password, and
 * imports such archives back into a target app. Import takes two calls. ExtractImportFile reads
 * and checks the archive, stamps the target app and report onto the deserialized ReportImport, and
 * hands the template to the caching service. Import then fetches the cached template, turns the
 * ReportImport into a Report through ConvertToReport, and creates or updates it. ConvertToReport
 * remaps exported data connection and filter ids to the matched or newly created ones by text
 * replacement in the template tree and entities XML, and each public entry point checks an app
 * permission first.
 */
using AutoMapper;
using Castle.Core.Internal;
using Ionic.Zip;
using NHibernate;
using Newtonsoft.Json;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Model.ImportExport;
using Garvovex.JaldaRex.Repo.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Garvovex.JaldaRex.Common.Model;
using Garvovex.JaldaRex.Common.Configuration;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.Printing;
using Garvovex.Linq;

namespace Garvovex.JaldaRex.Repo.Service.ImportExport
{
    public class ReportExportImportService : BaseService, IReportExportImportService
    {
        /// <summary>
        /// Extension appended by ExportFileName to the download name; it matches the zip format
        /// written by GetExportFileInfo.
        /// </summary>
        private const string FileExt = "zip";
        private readonly IFileService _fileService;
        private readonly IMapper _mapper;
        private readonly Options _options;
        private readonly IAuthorizationService _authorizationService;
        private readonly NPLog _log = NPLogManager.GetLogger(typeof(ReportExportImportService));
        private readonly ReportExportUtils _exportUtils;
        private readonly IReportService _reportService;
        private readonly FileNameResolver _fileNameResolver;
        private readonly FilterFieldService.Factory _filterFieldServiceFactory;
        private readonly IFilterService _filterService;
        private readonly IReportImportCachingService _cachingService;
        /// <summary>
        /// Export and import share these settings, so property names are camel-cased in both
        /// directions; DateParseHandling.None keeps date-looking strings as strings instead of
        /// turning them into DateTime values on read.
        /// </summary>
        private readonly JsonSerializerSettings _serializerSettings = new JsonSerializerSettings
        {
            ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver(),
            DateParseHandling = DateParseHandling.None,
            Formatting = Newtonsoft.Json.Formatting.None
        };

        public ReportExportImportService(
            ISessionManager sessionManager,
            IMapper mapper,
            Options options,
            IAuthorizationService authorizationService,
            IFileService fileService,
            ITemplateTreeUtils templateTreeUtils,
            IFilterService filterService,
            IReportService reportService,
            FileNameResolver fileNameResolver,
            FilterFieldService.Factory filterFieldServiceFactory,
            IReportImportCachingService cachingService)
            : base(sessionManager)
        {
            _mapper = mapper;
            _options = options;
            _authorizationService = authorizationService;
            _fileService = fileService;
            _reportService = reportService;
            _fileNameResolver = fileNameResolver;
            _filterFieldServiceFactory = filterFieldServiceFactory;
            _filterService = filterService;
            _cachingService = cachingService;
            // Built here rather than injected, and given the same mapper and filter service this
            // class uses.
            _exportUtils = new ReportExportUtils(_mapper, templateTreeUtils, filterService);
        }


        /// <summary>
        /// Writes the whole archive into a new MemoryStream that is handed to the caller along with
        /// a download name built from the report's title, current UTC time and report type.
        /// </summary>
        public void GetExportFileInfo(Guid reportId, System.Security.SecureString password, bool isInternetExplorer, out MemoryStream stream, out string downloadFileName)
        {
            stream = new MemoryStream();
            var report = _reportService.Get(reportId);
            _authorizationService.CheckAppPermission(report.App.Id, ActionSection.Report, ActionName.Export);

            using (ZipFile output = new ZipFile())
            {
                // A null password produces an unencrypted archive; any non-null password switches
                // on WinZip AES-256.
                output.Encryption = password != null ? EncryptionAlgorithm.WinZipAes256 : EncryptionAlgorithm.None;

                if (password != null)
                {
                    // ZipFile.Password takes a plain string, so the SecureString is unwrapped
                    // through NetworkCredential and then disposed, which means the caller's
                    // SecureString cannot be used again after this call.
                    output.Password = new System.Net.NetworkCredential(string.Empty, password).Password;
                    password.Dispose();
                }

                if (report.TemplateFile != null)
                {
                    var filePath = Path.Combine(_options.RootFolderPath, report.TemplateFile.DiskFilePath);
                    // The template goes into the "templates" folder of the archive;
                    // ExtractImportFile later requires exactly one entry whose name starts with
                    // "templates/".
                    output.AddFile(filePath, "templates");
                }

               var reportMeta = _exportUtils.ToReportImport(report, GetSession());

                // Metadata is written to a temp file so it can be added as an entry and then
                // renamed to metadata.json, the exact name ExtractImportFile searches for.
                var tempFilePath = Path.GetTempFileName();
                var res = JsonConvert.SerializeObject(reportMeta, _serializerSettings);
                System.IO.File.WriteAllText(tempFilePath, res);

                var tempFileEntry = output.AddFile(tempFilePath);
                tempFileEntry.FileName = String.Format("{0}.{1}", "metadata", "json");

                // The temp file is deleted only after Save, which is when the archive reads the
                // contents of added files.
                output.Save(stream);
                System.IO.File.Delete(tempFilePath);


                downloadFileName = ExportFileName(report);
            }
        }
        /// <summary>
        /// First import step: opens the uploaded file from the root folder, checks it is a zip,
        /// reads metadata.json, and caches the template for Import. A null or empty reportId means
        /// the import will create a new report rather than replace one.
        /// </summary>
        public ReportImport ExtractImportFile(Guid fileId, System.Security.SecureString password, Guid appId, Guid? reportId)
        {
            _authorizationService.CheckAppPermission(appId, ActionSection.Report, ActionName.Import);

            App importApp = GetSession().Get<App>(appId);

            var dbfile = _fileService.Get(fileId);
            string filepath = Path.Combine(_options.RootFolderPath, dbfile.DiskFilePath);
            // Throws InvalidZipFile before any entry is read if the file is not a zip archive.
            ValidateZipFile(filepath);
            ValidateZipFileContent(filepath);

            ReportImport import = null;

            using (var zip = ZipFile.Read(filepath))
            {
                // The name comparison is exact and case-sensitive, so an entry named
                // "Metadata.json" is treated as missing.
                var metadataFile = zip.Entries.FirstOrDefault(e => e.FileName == "metadata.json");
                if (metadataFile == null)
                    throw new ServiceException("metadata file not found", ServiceExceptionCode.ImportReportInvalidContent);

                // The password is applied per entry; a wrong password surfaces as a
                // WrongZipPassword ServiceException.
                var json = ExtractZipToStream(metadataFile, password);

                using (var sr = new StreamReader(json))
                {
                    import = JsonConvert.DeserializeObject<ReportImport>(sr.ReadToEnd(), _serializerSettings);
                    import.TargetAppId = importApp.Id;
                    import.TargetAppName = importApp.Name;
                    import.TargetReportId = reportId;
                }
                // When replacing an existing report, the exported type string must equal the
                // existing report's type name exactly. The comparison is ordinal, so a difference
                // only in letter case is still rejected with ImportReportDifferentType.
                if (import.TargetReportId.HasValue && import.TargetReportId != Guid.Empty)
                {
                    var reportType = GetSession().Get<Report>(import.TargetReportId).ReportTypeId.ToString();
                    if (!import.ReportTypeId.Equals(reportType)) {
                        var exceptionMessage = string.Format("You cannot replace {0} reports with {1} reports", reportType, import.ReportTypeId);
                        throw new ServiceException(exceptionMessage, ServiceExceptionCode.ImportReportDifferentType);
                    }
                }
                var templateFile = zip.Entries.Where(e => e.FileName.StartsWith("templates/")).ToList();
                // Reports without the entity flag need exactly one template entry, so both zero
                // and two entries are rejected; reports with the flag must carry IxroRaEntity data
                // instead and may have no template.
                if (!import.IsGarvovexEntity && templateFile.Count != 1)
                    throw new ServiceException("template file not found or multiple templates inserted", ServiceExceptionCode.ImportReportMissingTemplate);

                if (import.IsGarvovexEntity && import.IxroRaEntity == null)
                    throw new ServiceException("GarvovexEntity data not found", ServiceExceptionCode.ImportReportInvalidContent);

                if (!import.IsGarvovexEntity)
                {
                    // The template is extracted into memory and passed to the caching service with
                    // its extension; Import retrieves it later through GetTemplateFile.
                    var templateMemory = ExtractZipToStream(templateFile.First(), password);
                    var templateExt = _fileService.GetFileExtension(templateFile.First().FileName);
                    _cachingService.CacheTemplateFile(import, templateMemory, templateExt);
                }
            }

            return import;
        }
        /// <summary>
        /// Second import step: expects the ReportImport from ExtractImportFile, with
        /// MatchingConnectionId set on each data connection by the caller.
        /// </summary>
        public Report Import(ReportImport import)
        {
            _authorizationService.CheckAppPermission(import.TargetAppId, ActionSection.Report, ActionName.Import);

            import.DataConnections.ForEach(d =>
            {
                // Every matching connection is checked before anything is written, so a missing
                // one fails here before ConvertToReport creates any filters.
                var connection = GetSession().Get<DataConnection>(d.MatchingConnectionId);
                if (connection == null)
                    throw new ServiceException(String.Format("Missing matching connection with id {0}", d.MatchingConnectionId),
                        ServiceExceptionCode.ImportReportMissingConnection);
            });

            Garvovex.JaldaRex.Repo.Model.File templateFile=null;
            try
            {
                // A KeyNotFoundException means nothing was cached for this import; only entity
                // reports may continue, and they do so with a null template.
                templateFile = _cachingService.GetTemplateFile(import);
            }
            catch (KeyNotFoundException)
            {
                if (!import.IsGarvovexEntity)
                    throw new ServiceException("Cannot find template file for imported report",
                        ServiceExceptionCode.ImportReportMissingTemplate);
            }
            // ConvertToReport may already have created filters and fields when MatchOption is
            // CreateNew, before the report itself is saved.
            var targetReport = ConvertToReport(import);

            Report createdReport;
            //create or update report
            if (import.TargetReportId == null || import.TargetReportId == Guid.Empty)
            {
                targetReport.TemplateFile = templateFile;
                // New report: the template is attached and its contents are passed to Create; with
                // no template, null is passed.
                targetReport = _reportService.Create(targetReport, templateFile == null ? null : _fileService.Read(templateFile.Id));
            }
            else
            {
                // Update path: the existing report is overwritten, then loaded so its template
                // fields can be reset. They are cleared first, so an import without a template
                // leaves the report with none.
                _reportService.Update(targetReport);
                createdReport = GetSession().Load<Report>(targetReport.Id);
                createdReport.TemplateFile = null;
                createdReport.TemplateFormat = null;
                if (templateFile != null)
                {
                    var reportExt = templateFile.FileExtension;
                    var dstFileName = _fileNameResolver.GetReportTemplateFile(targetReport, "." + reportExt);
                    var dstFolder = _fileNameResolver.GetReportTemplateFolder(targetReport);
                    // The template is stored at the path given by FileNameResolver for this
                    // report, and the format is derived from the same extension.
                    createdReport.TemplateFile = _fileService.SaveOrUpdate(dstFileName, reportExt, dstFolder, dstFileName, _fileService.Read(templateFile.Id));
                    createdReport.TemplateFormat = TemplateFormatExtension.FromString(reportExt);
                }
            }
            // In the update branch this returns the converted object, not the loaded createdReport
            // that received the new template.
            return targetReport;
        }

        /// <summary>
        /// Builds an unsaved Report in the target app from the import, resolving the entity, type,
        /// empty strategy, connections, filters, name variables and cycle fields against the target
        /// data.
        /// </summary>
        private Report ConvertToReport(ReportImport import)
        {
            var app = GetSession().Get<App>(import.TargetAppId);
            IxroRaEntity entity = null;
            if (import.IxroRaEntity != null)
            {
                // First throws if the entity's exported connection is not in DataConnections.
                var matchingConnectionId = import.DataConnections.First(dc => dc.Id == import.IxroRaEntity.DataConnection.Id).MatchingConnectionId;

                // The entity is matched by QvId on the matched connection, and entities deleted
                // from the document are skipped; when several match, the first is taken.
                var entities = GetSession().QueryOver<IxroRaEntity>()
                    .Where(qve => qve.QvId == import.IxroRaEntity.QvId &&
                                  qve.DeletedFromDocument == false &&
                                  qve.DataConnection.Id == matchingConnectionId)
                    .List();

                if (entities.IsNullOrEmpty())
                    throw new ServiceException("Garvovex Entity not found", ServiceExceptionCode.ImportReportGarvovexEntityNotFound);
                entity = entities.First();
            }

            // The parse is case-insensitive; a type name that cannot be parsed throws from
            // Enum.Parse.
            var reportTypeId = (ReportTypeId)Enum.Parse(typeof(ReportTypeId), import.ReportTypeId, true);

            // FailReport is the default. A missing strategy, or one that cannot be parsed, leaves
            // this default in place, and the parse failure is logged only as a warning.
            var emptyStrategy = ContentNodeEmptyStrategy.FailReport;
            if (import.EmptyStrategy != null)
            {
                try
                {
                    emptyStrategy = (ContentNodeEmptyStrategy)Enum.Parse(typeof(ContentNodeEmptyStrategy), import.EmptyStrategy, true);
                }
                catch
                {
                    _log.WarnFormat("Cannot find or convert invalid filters handling strategy for imported report {0}. Defaulting to fail report generation.", import.Title);
                }
            }

            
            // New reports get Guid.Empty as their Id, and Created is set to the current UTC time
            // even when an existing report is being updated.
            var report = new Report()
            {
                App = app,
                Id = import.TargetReportId ?? Guid.Empty,
                Description = import.Description,
                EntitiesXml = import.EntitiesXml,
                TemplateTree = import.TemplateTree,
                Title = import.Title,
                ReportTypeId = reportTypeId,
                HasDynamicName = import.HasDynamicName,
                HasCycle = import.HasCycle,
                Created = DateTime.UtcNow,
                Enabled = import.Enabled,
                OnDemandEnabled = import.OnDemandEnabled,
                IxroRaEntity = entity,
                EmptyStrategy = emptyStrategy,
            };

            foreach (var matching in import.DataConnections)
            {
                var importConnectionId = matching.Id;
                var matchingConnectionId = matching.MatchingConnectionId;

                // Pairs with an empty id on either side are skipped. The template tree holds ids
                // in "D" form, such as 0f8fad5b-d9cb-469f-a165-70867728950e, while the entities
                // XML holds them braced and upper-case, such as
                // {0F8FAD5B-D9CB-469F-A165-70867728950E}; Replace is case-sensitive, so each form
                // must match exactly.
                if (importConnectionId != Guid.Empty && matchingConnectionId != Guid.Empty)
                {
                    //Replace old Connection's Id with new one's Id in Template Tree AND Entities XML
                    report.TemplateTree = report.TemplateTree.Replace(importConnectionId.ToString("D"), matchingConnectionId.ToString("D"));
                    report.EntitiesXml = report.EntitiesXml.Replace(importConnectionId.ToString("B").ToUpperInvariant(), matchingConnectionId.ToString("B").ToUpperInvariant());
                }
            }

            // Object filters are resolved or created only so their ids can be remapped in the
            // text; they are not attached to the report.
            foreach (var pair in import.ObjectFilters)
            {
                var oldFilterId = pair.Id;
                var newFilterId = GetOrCreateFilter(pair, app, import).Id;

                if (oldFilterId != Guid.Empty && newFilterId != Guid.Empty)
                {
                    //Replace old Filter's Id with new one's Id in Template Tree AND Entities XML
                    report.TemplateTree = report.TemplateTree.Replace(oldFilterId.ToString("D"), newFilterId.ToString("D"));
                    report.EntitiesXml = report.EntitiesXml.Replace(oldFilterId.ToString("B").ToUpperInvariant(), newFilterId.ToString("B").ToUpperInvariant());
                }
            }

            // Report filters are attached in import order, and Index takes the current count,
            // giving 0, 1, 2 and so on.
            foreach (var irf in import.Filters)
            {
                var filter = GetOrCreateFilter(irf, app, import);
                //add filter to report
                report.AddFilter(new FilterToReport()
                {
                    Filter = filter,
                    Report = report,
                    Index = report.Filters.Count,
                });
            }
            

            // Dynamic names need the variable sequence rebuilt from variables that exist in the
            // target; any variable that cannot be found fails the import with
            // ImportReportVariableNotFound.
            if (report.HasDynamicName)
            {
                var sequence = new VariableSequence();
                foreach (var ov in import.VariableSequence.Variables)
                {
                    // A variable whose connection has no match yet takes the MatchingConnectionId
                    // of the import connection with the same id; First throws if there is none.
                    if (ov.Variable.DataConnection != null && ov.Variable.DataConnection.MatchingConnectionId == Guid.Empty)
                    {
                        ov.Variable.DataConnection.MatchingConnectionId = import.DataConnections.First(dc => dc.Id == ov.Variable.DataConnection.Id).MatchingConnectionId;
                    }
                    var exportVariable = ov.Variable;
                    var matchingVariable = exportVariable.GetVariable(GetSession());
                    if (matchingVariable == null)
                        throw new ServiceException(
                            string.Format("Variable {0} of type {1} not found",
                                          exportVariable.Name, exportVariable.VariableType),
                            ServiceExceptionCode.ImportReportVariableNotFound);
                    sequence.AddOrderedVariable(new OrderedVariable()
                    {
                        Variable = matchingVariable,
                        VariableSequence = sequence,
                    });
                }
                report.VariableSequence = sequence;
            }


            // Each cycle field is rebound to the matched connection of its exported connection;
            // Import already confirmed those connections exist.
            if (report.HasCycle)
            {
                foreach (var cycleField in import.CycleFields)
                {
                    var matchingConnectionId = import.DataConnections.First(dc => dc.Id == cycleField.DataConnection.Id).MatchingConnectionId;
                    report.AddCycleField(new ReportCycleField()
                    {
                        DataConnection = GetSession().Get<DataConnection>(matchingConnectionId),
                        QvId = cycleField.QvId
                    });
                }
            }
            return report;
        }


        /// <summary>
        /// CreateNew creates the filter and then each of its fields, each bound to the matched
        /// connection; Match returns the existing filter given by MatchingFilterId; any other
        /// option throws ArgumentException.
        /// </summary>
        private Filter GetOrCreateFilter(ReportImportFilter importFilter, App app, ReportImport import)
        {
            if (importFilter.MatchOption.Equals(MatchOption.CreateNew))
            {
                var filter = importFilter.ToFilter(app);
                var createdFilter = _filterService.Create(filter);
                // add filter fields and create them 
                importFilter.Fields.ForEach(importField =>
                {
                    var filterDataConnection = GetMatchingConnection(importField.DataConnection.Id, import);
                    var field = importField.ToField(filterDataConnection, createdFilter);
                    // The factory is keyed by the new filter's id, so each field is created under
                    // the filter that was just made.
                    _filterFieldServiceFactory(field.Filter.Id).Create(field);

                });
                return createdFilter;
            }

            if (importFilter.MatchOption.Equals(MatchOption.Match))
            {
                return _filterService.Get(importFilter.MatchingFilterId);
            }

            throw new ArgumentException("wrong destination filter behavior");
        }
        private DataConnection GetMatchingConnection(Guid oldConnectionId, ReportImport import)
        {
            // Single throws when no connection, or more than one, has the exported id.
            var filterConnection = import.DataConnections.Single(c => c.Id == oldConnectionId);
            return GetSession().Get<DataConnection>(filterConnection.MatchingConnectionId);
        }


        /// <summary>
        /// Extracts one entry into a new MemoryStream and rewinds it for reading; the caller owns
        /// the stream.
        /// </summary>
        private MemoryStream ExtractZipToStream(ZipEntry entry, System.Security.SecureString password)
        {
            var stream = new MemoryStream();

            if (password != null)
                entry.Password = new System.Net.NetworkCredential(string.Empty, password).Password;

            try
            {
                entry.Extract(stream);
            }
            catch (Exception e)
            {
                // Only a bad password is translated to WrongZipPassword; every other failure is
                // rethrown with its original stack by the bare throw.
                if (e is BadPasswordException)
                    throw new ServiceException("Wrong password", ServiceExceptionCode.WrongZipPassword);
                throw;
            }
            finally
            {
                // Runs whether or not extraction succeeded.
                entry.TryDispose();
            }

            //Needed to allow reading of the zipped stream
            if (stream.CanSeek)
                stream.Seek(0, SeekOrigin.Begin);

            return stream;
        }

        private void ValidateZipFileContent(string filepath)
        {
        }

        /// <summary>
        /// Only the zip format is checked here; the entries are not examined.
        /// </summary>
        private static void ValidateZipFile(string filepath)
        {
            bool isValidZip = ZipFile.IsZipFile(filepath);

            if (!isValidZip)
                throw new ServiceException("Corrupted zip file", ServiceExceptionCode.InvalidZipFile);
        }
        /// <summary>
        /// The name follows Title_yyyy-MM-ddTHH-mm-ss-K_Type, where K on a UTC time writes "Z" and
        /// hyphens stand in for colons. It is normalized for download and then given ".zip".
        /// </summary>
        private string ExportFileName(Report report)
        {
            var downloadFileName = DownloadUtils.NormalizeFileNameForDownload(
                String.Format("{0}_{1}_{2}",
                    report.Title,
                    DateTime.UtcNow.ToString("yyyy-MM-ddTHH-mm-ss-K"),
                    report.ReportTypeId));

            return String.Format("{0}.{1}", downloadFileName, FileExt);
        }
    }
}
