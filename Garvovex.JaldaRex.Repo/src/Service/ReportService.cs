/*
 * Creates, updates and deletes reports through the NHibernate session, and keeps each report's
 * template file, template tree, filters, variables and cycle fields consistent with it. Create
 * checks the permission filter, then hands the report and an optional template stream to OnCreate.
 * OnCreate builds a fresh entity from the incoming report, persists it through the base service,
 * links filters, writes either an uploaded or an embedded default template, and sets the
 * serialized template tree. OnUpdate copies fields onto the stored report and rebuilds its
 * filters, variables and cycle fields. Where old links are cleared and new ones added, the session
 * is flushed in between. OnDelete unlinks on-demand requests and entities filters and deletes the
 * report's variables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FluentNHibernate.Conventions;
using NHibernate;
using NHibernate.Linq;
using NHibernate.Criterion;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Utils;
using System.IO;
using NHibernate.Util;
using Newtonsoft.Json;
using Garvovex.Printing.Trees;
using Garvovex.JaldaRex.Common.Model;
using Garvovex.JaldaRex.Common.Task;
using Garvovex.Reporting.Reports.Tree.Template;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Common.Configuration;
using Garvovex.JaldaRex.Repo.Service.PermissionFilters;
using File = Garvovex.JaldaRex.Repo.Model.File;

namespace Garvovex.JaldaRex.Repo.Service
{
    /// <summary>
    /// The OnCreate, OnUpdate and OnDelete overrides plug report-specific steps into
    /// BaseCrudService, and the permission filter given to the base is also checked directly by
    /// Create.
    /// </summary>
    public class ReportService : BaseCrudService<Report>, IReportService
    {
        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(ReportService));

        /// <summary>
        /// Only ReportTitleValidationOff is read from these options, and it turns off the
        /// duplicate-title check.
        /// </summary>
        private readonly Options _options;
        /// <summary>
        /// Supplies the folder and file path under which a report's template file is saved.
        /// </summary>
        private readonly FileNameResolver _fileNameResolver;
        private readonly IVariableService _variableService;
        private readonly ITemplateFileService _templateFileService;
        private readonly IFileService _fileService;

        public ReportService(ISessionManager sessionManager, QueryUtils queryUtils, Options options, IFileService fileService, FileNameResolver fileNameResolver, IVariableService variableService, ITemplateFileService templateFileService, ICrudPermissionFilter<Report> permissionFilter)
            : base(sessionManager, queryUtils, permissionFilter)
        {
            _options = options;
            _fileService = fileService;
            _fileNameResolver = fileNameResolver;
            _variableService = variableService;
            _templateFileService = templateFileService;
        }

        /// <summary>
        /// After the base lookup, this fills in the variable sequence and computes
        /// IsCacheAvailable. That flag is true only when the app has at least one data connection
        /// and every connection has a LastCacheUpdate, so an app with no connections gives false.
        /// </summary>
        public override Report Get(Guid id)
        {
            var dbReport = base.Get(id);

            if (dbReport == null)
            {
                return null;
            }

            dbReport.VariableSequence = _variableService.LoadVariablesFor(dbReport.VariableSequence);
            dbReport.IsCacheAvailable = !dbReport.App.DataConnections.IsEmpty() && dbReport.App.DataConnections.All(a => a.LastCacheUpdate.HasValue);

            return dbReport;
        }

        /// <summary>
        /// The stream may be null, in which case OnCreate falls back to an embedded default
        /// template whenever a template format is known.
        /// </summary>
        public virtual Report Create(Report report, Stream templateStream)
        {
            if (CrudPermissionFilter != null)
                CrudPermissionFilter.CheckCreate(report);

            return OnCreate(report, templateStream);
        }

        /// <summary>
        /// The stored file is opened as the template stream only when a template file is referenced
        /// and the report type allows uploads. Otherwise TemplateFile is cleared, so OnCreate picks
        /// a default template by report type.
        /// </summary>
        public override Report OnCreate(Report t)
        {
            FileStream templateStream = null;
			if (t.TemplateFile != null && _templateFileService.CanUpload(t.ReportTypeId))
				templateStream = _fileService.Read(t.TemplateFile.Id);
			else
				t.TemplateFile = null;

			return OnCreate(t, templateStream);
        }

        /// <summary>
        /// The incoming report t is used only as a source of values, and the returned report is a
        /// new entity built from it. If TemplateFile is null, the format and default resource name
        /// come from the report type. Otherwise the format comes from the uploaded file's
        /// extension.
        /// </summary>
        public virtual Report OnCreate(Report t, Stream templateStream)
        {
            var session = GetSession();

            var app = session.Load<Model.App>(t.App.Id);

            TemplateFormat? templateFormat = null;
            string templateName = null;

            // when no template file is specified,create default ones
            if (t.TemplateFile == null)
            {
                // IxroRaLayout and unlisted types leave the format null, so no template file is
                // written. For a type other than IxroRaLayout, EmptyTree then throws unless the
                // caller supplied a TemplateTree.
                switch (t.ReportTypeId)
                {
                    case ReportTypeId.Excel:
                        templateFormat = TemplateFormat.Xlsx;
                        templateName = "DefaultTemplate.xlsx";
                        break;
                    case ReportTypeId.Html:
                        templateFormat = TemplateFormat.Html;
                        templateName = "DefaultTemplate.html";
                        break;
                    case ReportTypeId.PixelPerfect:
                        templateFormat = TemplateFormat.Npx;
                        templateName = "DefaultTemplate.npx";
                        break;
                    case ReportTypeId.PowerPoint:
                        templateFormat = TemplateFormat.Pptx;
                        templateName = "DefaultTemplate.pptx";
                        break;
                    case ReportTypeId.IxroRaLayout:
                        templateFormat = null;
                        break;
                    case ReportTypeId.Word:
                        templateFormat = TemplateFormat.Docx;
                        templateName = "DefaultTemplate.docx";
                        break;
                    default:
                        templateFormat = null;
                        break;
                }
            }
            else
            {
                var templateFile = GetSession().Load<File>(t.TemplateFile.Id);

                // no length and path check required, it has already done when uploading file

                var templateExtension = Path.GetExtension(templateFile.FileName).Remove(0, 1);
                try
                {
                    // For a file named report.docx, the extension ".docx" loses its dot and "docx"
                    // is parsed here. A parse failure is rethrown as a ServiceException with
                    // GenericError, keeping the original message.
                    templateFormat = TemplateFormatExtension.FromString(templateExtension);
                }
                catch (Exception ex)
                {
                    throw new ServiceException(ex.Message, ServiceExceptionCode.GenericError);
                }
            }

            // This literal is an empty entity list. The same literal is compared after creation to
            // decide whether entities filters need syncing.
            if (t.EntitiesXml == null)
                t.EntitiesXml = "<property name=\"Entities\" type=\"XMLSerializable\" class=\"TNSCOfficeReportEntityList\"/>";

            // remove the VariableSequence if dynamic name is disabled
            if (!t.HasDynamicName)
                t.VariableSequence = null;

            // create a variable sequence if dynamic name is enabled and save it
            if (t.HasDynamicName && t.VariableSequence != null)
            {
                // Each ordered variable is given a persisted variable from GetOrCreate and a back
                // reference to the sequence, so the sequence is saved with resolved variables.
                t.VariableSequence.Variables.ForEach(ov =>
                {
                    ov.Variable = _variableService.GetOrCreate(ov.Variable);
                    ov.VariableSequence = t.VariableSequence;
                });
            }

            var qv = t.IxroRaEntity != null ? session.Load<IxroRaEntity>(t.IxroRaEntity.Id) : null;

            // Only the fields listed here are copied. Cycle fields, filters, the template file and
            // the template tree are attached after this point.
            var report = new Model.Report
            {
                App = app,
                Title = t.Title,
                Description = t.Description,
                ReportTypeId = t.ReportTypeId,
                IxroRaEntity = qv,
                TemplateFormat = templateFormat,
                EntitiesXml = t.EntitiesXml,
                Enabled = t.Enabled,
                OnDemandEnabled = t.OnDemandEnabled,
                HasDynamicName = t.HasDynamicName,
                VariableSequence = t.VariableSequence,
                HasCycle = t.HasCycle,
                EmptyStrategy = t.EmptyStrategy
            };

            if (t.HasCycle)
            {
                // For three fields sharing a QvId and data connection id, FindDuplicates returns
                // the last two. Removing them leaves each key added once.
                var list = FindDuplicates(t.CycleFields);

                list.ForEach((c) => t.CycleFields.Remove(c));

                t.CycleFields.ForEach(report.AddCycleField);
            }

            // The base create runs before the filters, entities filters and template file are
            // attached. The template folder and path below are resolved from this report.
            base.OnCreate(report);

            // The incoming report's filter links are copied onto the new report.
            UpdateReportFilters(t, report);

            //update entitiesFilters only when we already have entities set in report
            if (report.EntitiesXml != "<property name=\"Entities\" type=\"XMLSerializable\" class=\"TNSCOfficeReportEntityList\"/>")
                UpdateEntitiesFilters(report);

            // No template file is written when the format is null, for example for IxroRaLayout
            // reports.
            if (templateFormat.HasValue)
            {
                try
                {
                    var templateFolder = _fileNameResolver.GetReportTemplateFolder(report);
                    var templatePath = _fileNameResolver.GetReportTemplateFile(report, templateFormat.Value.ToFileExtensionWithDot());

                    // Without an uploaded stream, the embedded resource is chosen by the
                    // templateName from the switch. For Excel, that is the Resources entry ending
                    // in DefaultTemplate.xlsx.
                    if (templateStream == null)
                    {
                        _log.DebugFormat("Create empty template for templateFile {0}", report.Id);

                        string streamName = string.Format("Garvovex.JaldaRex.Repo.Resources.{0}", templateName);
                        templateStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(streamName);
                    }

                    // The using block disposes the stream in both cases, whether it came from the
                    // upload or from the embedded resource.
                    using (templateStream)
                    {
                        _log.DebugFormat("Copy template for templateFile {0}", report.Id);
                        // The saved file replaces any uploaded file as the report's template. The
                        // uploaded file is deleted afterwards unless it is marked as a default
                        // template.
                        var templateFile = _fileService.SaveOrUpdate(templatePath, templateFormat.Value.ToFileExtension(), templateFolder, templatePath, templateStream);
                        report.TemplateFile = templateFile;
                    }

                    // if the previous template wasn't a default one, delete it
                    if (t.TemplateFile != null && !TemplateIsDefault(t.TemplateFile))
                        _fileService.Delete(t.TemplateFile.Id);
                }
                catch (Exception ex)
                {
                    // Any failure while resolving paths, saving or deleting is rethrown as a
                    // generic exception, with the cause kept as the inner exception.
                    throw new Exception("Impossible to create the template", ex);
                }
            }

            // Layout reports build their tree from the linked entity. All other reports take the
            // supplied tree or an empty one, and lose any entity link.
            if (report.ReportTypeId == ReportTypeId.IxroRaLayout)
            {
                PopulateTreeIfQvEntityReport(session, report);
            }
            else
            {
                report.TemplateTree = t.TemplateTree ?? EmptyTree(templateFormat);
                report.IxroRaEntity = null;
            }
            
            return report;
        }

        /// <summary>
        /// New FilterToReport objects are built from the incoming links, keeping each link's
        /// Filter, Index and Report. The existing links are cleared and the session flushed, so the
        /// removals reach the database before the copies are added.
        /// </summary>
        private void UpdateReportFilters(Report webReport, Report dbReport)
        {
            // clone app Filters
            var newFilters = webReport.Filters.Select(f => new FilterToReport
            {
                Filter = f.Filter,
                Index = f.Index,
                Report = f.Report
            }).ToList();

            dbReport.Filters.Clear();
            GetSession().Flush();
            newFilters.ForEach(dbReport.AddFilter);
        }

        /// <summary>
        /// The enum name is lowercased to form the node's ReportFormat, so Xlsx becomes "xlsx". A
        /// missing format throws instead.
        /// </summary>
        private string EmptyTree(TemplateFormat? templateFormat)
        {
            if (!templateFormat.HasValue)
                throw new Exception("templateFormat is null when generation template tree");

            var format = templateFormat.ToString().ToLowerInvariant();
            var templateNode = new OfficeReportNode { ReportFormat = format };
            //empty tree
            var templateTree = new TemplateTree(templateNode);

            // TypeNameHandling.Auto writes type names where the runtime type differs from the
            // declared one, so the concrete node type can be restored when the tree is read back.
            var serializeSettings = new JsonSerializerSettings()
            {
                TypeNameHandling = TypeNameHandling.Auto,
                ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
                PreserveReferencesHandling = PreserveReferencesHandling.Objects, // serialize each object only once, then use references
            };
            var templateTreeSerialized = JsonConvert.SerializeObject(templateTree, serializeSettings);
            return templateTreeSerialized;
        }

        /// <summary>
        /// Returns true when at least one TemplateFile row points at this file and is flagged
        /// IsDefault.
        /// </summary>
        private bool TemplateIsDefault(File templateFile)
        {
            var session = GetSession();
            var query = session.QueryOver<TemplateFile>()
                .Where(t => t.File.Id == templateFile.Id)
                .Where(t => t.IsDefault);

            var count = query.RowCount();
            return count > 0;
        }

        /// <summary>
        /// When the report has a linked entity, the tree becomes a single node holding that
        /// entity's data connection id and QvId. Without an entity, TemplateTree is left unchanged.
        /// </summary>
        private void PopulateTreeIfQvEntityReport(ISession session, Report report)
        {
            var qv = report.IxroRaEntity != null ? session.Load<IxroRaEntity>(report.IxroRaEntity.Id) : null;

            if (qv != null)
            {
                report.IxroRaEntity = qv;

                var qbNodeEntity = new SomethingReportNode
                {
                    ConnectionId = qv.DataConnection.Id,
                    ObjectId = qv.QvId
                };

                var serializeSettings = new JsonSerializerSettings()
                {
                    TypeNameHandling = TypeNameHandling.Auto,
                    ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
                    PreserveReferencesHandling = PreserveReferencesHandling.Objects, // serialize each object only once, then use references
                };
                var toSerialize = new TemplateTree(qbNodeEntity);
                report.TemplateTree = JsonConvert.SerializeObject(toSerialize, serializeSettings);
            }
        }

        /// <summary>
        /// All current entities-filter links are detached, and then one filter is attached for each
        /// id extracted from the XML. A null EntitiesXml leaves the links untouched.
        /// </summary>
        private void UpdateEntitiesFilters(Report report)
        {
            var session = GetSession();
            if (report.EntitiesXml != null)
            {
                var ids = NsqUtils.ExtractEntitiesFilterIds(report.EntitiesXml);
                var oldEntitiesFilters = report.EntitiesFilters.ToList();

                foreach (var oldEntitiesFilter in oldEntitiesFilters)
                {
                    oldEntitiesFilter.RemoveEntitiesReport(report);
                }

                foreach (var id in ids)
                {
                    var filter = session.Load<Filter>(id);
                    //update
                    report.AddEntitiesFilter(filter);
                }
            }
        }

        /// <summary>
        /// Returns false when no stored report has this id. Filters, the entity link and scalar
        /// fields are always overwritten. EntitiesXml and TemplateTree change only when the
        /// incoming values are non-null.
        /// </summary>
        protected override bool OnUpdate(Report t)
        {
            var session = GetSession();
            var dbReport = session.Query<Report>().FirstOrDefault(a => a.Id == t.Id);

            if (dbReport == null)
            {
                return false;
            }

            UpdateReportFilters(t, dbReport);

            if (t.EntitiesXml != null)
            {
                UpdateEntitiesXml(dbReport, t.EntitiesXml);
            }

            if (t.TemplateTree != null)
            {
                dbReport.TemplateTree = t.TemplateTree;
            }

            dbReport.IxroRaEntity = t.IxroRaEntity != null ? session.Load<IxroRaEntity>(t.IxroRaEntity.Id) : null;
            // A null entity clears the link. In that case the tree keeps the value set just above,
            // or its stored value.
            PopulateTreeIfQvEntityReport(session, dbReport);

            dbReport.Title = t.Title;
            dbReport.Description = t.Description;
            dbReport.Enabled = t.Enabled;
            dbReport.OnDemandEnabled = t.OnDemandEnabled;
            dbReport.HasDynamicName = t.HasDynamicName;
            dbReport.HasCycle = t.HasCycle;
            dbReport.EmptyStrategy = t.EmptyStrategy;

            // remove the old Variables
            if (dbReport.VariableSequence != null)
            {
                // The old variables are detached and deleted on every update, even when dynamic
                // naming stays on. They are recreated below through GetOrCreate.
                var oldvariables = dbReport.VariableSequence.Variables.ToList();
                oldvariables.ForEach(ov =>
                {
                    ov.VariableSequence.RemoveOrderedVariable(ov);
                    _variableService.Delete(ov.Variable.Id);
                });
            }

            // update the variables
            if (t.HasDynamicName)
            {
                if (dbReport.VariableSequence == null)
                    dbReport.VariableSequence = new VariableSequence();

                t.VariableSequence.Variables.ForEach(ov =>
                    dbReport.VariableSequence.AddOrderedVariable(new OrderedVariable { Variable = _variableService.GetOrCreate(ov.Variable) })
                    );
            }

            // Duplicates are dropped from the incoming list before it is copied, so each QvId and
            // data connection pair appears once.
            var list = FindDuplicates(t.CycleFields);
            list.ForEach((c) => t.CycleFields.Remove(c));

            // The copies are taken before the stored list is cleared. These new ReportCycleField
            // objects are what get added back.
            var webCycleFields = t.CycleFields.Select((c) =>
                new ReportCycleField() { QvId = c.QvId, DataConnection = c.DataConnection }).ToList();

            //Remove cycle fields
            dbReport.CycleFields.ToList().ForEach(dbReport.RemoveCycleField);

            // The flush sends the cycle-field removals to the database before any replacements are
            // added.
            session.Flush();

            //Update cycle fields
            if (t.HasCycle)
            {
                // When HasCycle is false, the report is left with no cycle fields.
                webCycleFields.ForEach(dbReport.AddCycleField);
            }

            return true;
        }

        /// <summary>
        /// Sets the XML and resyncs the entities-filter links from it. It always returns true.
        /// </summary>
        public bool UpdateEntitiesXml(Report report, string entitiesXml)
        {
            report.EntitiesXml = entitiesXml;

            //update entitiesfilter referent to this report
            UpdateEntitiesFilters(report);

            return true;
        }

        /// <summary>
        /// Get all on demand reports with pagination support
        /// </summary>
        public DataPage<Report> GetOnDemandDataList(int offset = 0, int limit = 50, IList<KeyValuePair<string, bool>> sorting = null, QueryFilter[] filters = null)
        {
            // Paging, sorting and filtering over all reports are delegated to QueryUtils, with
            // defaults of offset 0 and 50 rows.
            var session = GetSession();
            var query = session.QueryOver<Report>();

            return QueryUtils.GetOnDemandDataList(query, offset, limit, sorting, filters);
        }

        /// <summary>
        /// With validation switched off, no title counts as a duplicate. Otherwise other reports in
        /// the same app with exactly this title are counted, excluding reportId. Renaming report A
        /// to report B's title in the same app gives a count of 1, while keeping A's own title
        /// gives 0.
        /// </summary>
        private bool IsDuplicateReportTitle(Guid reportId, string title, Guid appId)
        {
            if (_options.ReportTitleValidationOff)
            {
                return false;
            }

            var session = GetSession();

            var countReportsSameTitleSameApp = session.QueryOver<Report>()
                .Where(r => r.Title == title)
                .Where(r => r.Id != reportId)
                .Where(r => r.App.Id == appId)
                .RowCount();

            return countReportsSameTitleSameApp > 0;
        }

        public bool IsTitleAvailable(Guid reportId, string title, Guid appId)
        {
            return !IsDuplicateReportTitle(reportId, title, appId);
        }

        /// <summary>
        /// Returns null when the report does not exist. On-demand requests are unlinked before the
        /// base delete, so they keep existing without a report. Entities-filter links and the
        /// variable sequence are removed afterwards.
        /// </summary>
        protected override Report OnDelete(Guid id)
        {
            var session = GetSession();
            var report = session.Get<Report>(id);

            if (report == null)
            {
                return null;
            }

            var ondemands = session.QueryOver<OnDemandRequest>().Where(req => req.Report != null && req.Report.Id == id);
            foreach (var ondemand in ondemands.List())
            {
                ondemand.Report = null;
            }

            var dbReport = base.OnDelete(id);

            var oldEntitiesFilters = report.EntitiesFilters.ToList();
            foreach (var oldEntitiesFilter in oldEntitiesFilters)
            {
                oldEntitiesFilter.RemoveEntitiesReport(report);
            }

            DeleteVariableSequence(report.VariableSequence);

            return dbReport;
        }

        /// <summary>
        /// Returns null when the assembly has no resource with this name.
        /// </summary>
        public Stream GetResourceStream(string resourceName)
        {
            return Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
        }

        /// <summary>
        /// The variables are copied out and the list cleared, and the session is flushed before
        /// each variable is deleted. This way the ordered links are removed before the variables
        /// they point to.
        /// </summary>
        private void DeleteVariableSequence(VariableSequence vs)
        {
            if (vs != null)
            {
                var variableSequences = vs.Variables.ToList();
                vs.Variables.Clear();
                GetSession().Flush();
                variableSequences.ForEach(ov => _variableService.Delete(ov.Variable.Id));
            }
        }

        /// <summary>
        /// Groups fields by QvId and data connection id, and returns every field after the first in
        /// each group. For keys A, A, B, A, the result is the second and third A.
        /// </summary>
        private IList<ReportCycleField> FindDuplicates(IList<ReportCycleField> cycleFields)
        {
            return cycleFields.GroupBy(c => new { c.QvId, c.DataConnection.Id })
                          .Where(v => v.Count() > 1)
                          .SelectMany(v => v.Skip(1)).ToList();
        }
    }
}
