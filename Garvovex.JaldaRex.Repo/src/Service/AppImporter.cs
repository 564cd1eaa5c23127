/*
 * Imports an app from a zip interchange archive into the repository. The archive is unpacked to a
 * temp folder, and its app.nsq XML and two ini files feed a variable resolver. An app, its
 * connections, filters and reports are then created in that order, and the folder is deleted.
 * Archive ids are mapped to new repository ids in one shared dictionary, and each later step
 * rewrites references through it, so connections must exist before filters and filters before
 * reports. A failure inside a single XML node is logged to the result and that node is skipped.
 */
using Autofac;
using NHibernate;
using Garvovex.JaldaRex.Common.Model;
using Garvovex.JaldaRex.Common.Task;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Web;
using System.Xml;

namespace Garvovex.JaldaRex.Repo.Service
{
    public partial class AppImporter
    {
        private readonly IStringCipher _stringCipher;
        /// <summary>
        /// Created by CreateApp; every filter and report is attached to it.
        /// </summary>
        private App _app;
        /// <summary>
        /// Keyed by repository connection id, not archive id, so CreateFilters translates through
        /// _idsMap before looking a connection up.
        /// </summary>
        private Dictionary<Guid, DataConnection> _connectionsMap;
        private string _environmentVarsIniFilePath;
        /// <summary>
        /// Keyed by repository filter id, which is the form report filter references are mapped to
        /// before they are looked up here.
        /// </summary>
        private Dictionary<Guid, Filter> _filtersMap;
        private string _nsqFilePath;
        /// <summary>
        /// The parsed app.nsq document; every XPath query without an explicit root runs against it.
        /// </summary>
        private XmlDocument _nsqXmlDoc;
        private Dictionary<Guid, Report> _reportsMap;
        private string _systemVarsIniFilePath;
        /// <summary>
        /// May not exist in the archive, in which case no report gets a template.
        /// </summary>
        private string _templatesDir;
        private string _unpackDirectory;
        private AppImportVariableResolver _variablesResolver;

        /// <summary>
        /// Archive id to repository id for imported connections, filters and reports. A reference
        /// to an archive id with no entry here is left unchanged or dropped, depending on where it
        /// appears.
        /// </summary>
        private readonly Dictionary<Guid, Guid> _idsMap = new Dictionary<Guid, Guid>();

        public AppImporter(IStringCipher stringCipher)
        {
            _stringCipher = stringCipher;
        }

        public ISessionManager SessionManager { get; set; }
        public IAppService AppService { get; set; }
        public IDataConnectionService DataConnectionService { get; set; }
        public IFileService FileService { get; set; }
        public IReportService ReportService { get; set; }

        public FileNameResolver FileNameResolver { get; set; }

        public AppImportSettings Settings { get; set; }

        private AppImportResult Result { get; set; }

        /// <summary>
        /// Only usable after Init has built the resolver.
        /// </summary>
        private string ReplaceVars(string expr)
        {
            return _variablesResolver.ReplaceVars(expr);
        }

        /// <summary>
        /// Each step reads state that earlier steps left in fields, so the order below is required
        /// and the instance runs one import.
        /// </summary>
        public AppImportResult Import()
        {
            // Created first because every log helper writes into it.
            Result = new AppImportResult();

            Init();

            // Compute required resources before provisioning them.
            ComputeRequiredDepedendencies();

            CreateApp();

            // Connections must be created before filters
            CreateConnections();

            // Create filters before reports: filters reference connections
            CreateFilters();

            CreateReports();

            CleanUp();

            // Update stats
            LogInfoToResult("Import completed");

            // Counted after the last log entry, so the totals include every warning and every
            // error logged by the per-node catches.
            Result.Stats.Warnings = Result.Logs.Count(e => e.Type == AppImportResult.LogEntryType.Warn);
            Result.Stats.Errors = Result.Logs.Count(e => e.Type == AppImportResult.LogEntryType.Error);

            return Result;
        }

        private void LogErrorToResult(string error)
        {
            Result.AddError(error);
        }

        private void LogWarnToResult(string warn)
        {
            Result.AddWarn(warn);
        }

        private void LogInfoToResult(string info)
        {
            Result.AddInfo(info);
        }

        #region Reports Import

        /// <summary>
        /// Creates one report per TNSCOfficeReport node, rewriting the connection and filter ids
        /// inside its entities XML to the new repository ids, attaching imported filters and
        /// uploading its template file when one is found.
        /// </summary>
        private void CreateReports()
        {
            LogInfoToResult("Importing reports");

            // ForeachNode catches any exception thrown inside this lambda, logs it as an error and
            // skips the report, so the throws below drop one report rather than ending the import.
            _reportsMap = this.ForeachNode("//property[@name='OfficeReports']/class[@classname='TNSCOfficeReport']",
                node =>
                {
                    // A missing ID property passes null to Guid.Parse, which throws, so such a
                    // report is skipped.
                    Guid id = ExtractProp(node, "ID", Guid.Parse);
                    string title = ExtractProp(node, "Label_", ReplaceVars);

                    var type = ExtractProp(node, "ReportType", ReportTypeExtension.FromString);

                    // App template can be of two types: single file or zipped directory
                    string templateFile = null;

                    if (type != ReportTypeId.Excel) // Excel reports have no templates
                    {
                        // Templates are looked up by the original report id in braced upper-case
                        // form, so the file for id 1a2b... must be named like "{1A2B...}.docx" in
                        // the templates folder; an archive without that folder has no templates.
                        string[] templateFilesArray = Directory.Exists(_templatesDir)
                            ? Directory.GetFiles(_templatesDir, id.ToString("B").ToUpperInvariant() + ".*") : new string[0];

                        // A missing template is only a warning; the report is still created
                        // without a file.
                        if (templateFilesArray.Length == 0)
                        {
                            LogWarnToResult($"Report {title} has not a template");
                        }
                        else
                        {
                            if (templateFilesArray.Length > 1)
                            {
                                // Two files with the same id stem, such as {ID}.docx and
                                // {ID}.xlsx, make the choice ambiguous, so this report is skipped
                                // and the message is logged as an error.
                                throw new Exception(String.Format("More than a template exists for report {0}", title));
                            }

                            templateFile = templateFilesArray[0];
                        }
                    }

                    // The format is the extension after the last dot of the Template property, so
                    // "q1.v2.docx" gives "docx"; a missing value or a name without a dot leaves it
                    // null.
                    var templatetFormat = ExtractProp<TemplateFormat?>(node, "Template", t =>
                    {
                        if (String.IsNullOrEmpty(t)) return null;

                        int idx = t.LastIndexOf('.');
                        if (idx < 0) return null;

                        var ext = t.Substring(idx + 1);
                        return TemplateFormatExtension.FromString(ext);
                    });

                    // Without this node there is nothing to rewrite or store, so the report is
                    // rejected.
                    XmlNode entitiesNode = node.SelectSingleNode("properties/property[@name='Entities']");

                    if (entitiesNode == null)
                    {
                        throw new InvalidOperationException($"Malformed EntitiesXml node for report {id}");
                    }
                    // Update datasource id
                    XmlNodeList datasourceNodes = entitiesNode.SelectNodes("class//property[@name='DatabaseConnectionID']");
                    if (datasourceNodes != null)
                    {
                        for (int i = 0; i < datasourceNodes.Count; i++)
                        {
                            XmlNode nodeText = datasourceNodes[i];
                            // Unlike the filter ids below, this parse is not guarded, so an
                            // unparsable connection id drops the whole report.
                            Guid oldConnectionId = Guid.Parse(nodeText.InnerText); // Old connection id

                            // Substitute the ids of imported connection if their mapping exists, otherwise just keep them as they are
                            if (_idsMap.ContainsKey(oldConnectionId))
                            {
                                // Written in braced upper-case form, such as {1A2B...}, the same
                                // form the template lookup uses.
                                nodeText.InnerText = _idsMap[oldConnectionId].ToString("B").ToUpperInvariant();
                            }
                        }
                    }

                    // Update filter ids in Properties list
                    XmlNodeList propertiesNodes = entitiesNode.SelectNodes("class//property[@name='Properties']/values/value[@key='ixroraapplication.filterid']");
                    if (propertiesNodes != null)
                    {
                        for (int i = 0; i < propertiesNodes.Count; i++)
                        {
                            // Extract guid from attribute Value
                            try
                            {
                                // A value entry without a value attribute throws here as well and
                                // is passed over by the catch like an unparsable id.
                                Guid guid = Guid.Parse(propertiesNodes[i].Attributes["value"].InnerText); // Old filter id
                                if (_idsMap.ContainsKey(guid))
                                {
                                    Guid guidNew = _idsMap[guid];
                                    propertiesNodes[i].Attributes["value"].InnerText = guidNew.ToString("B").ToUpperInvariant();
                                }
                            }
                            catch
                            {
                                // Skip guids not parsable or present in filter
                            }
                        }
                    }

                    // Update filter ids in Filter class list                
                    XmlNodeList filterNodes = entitiesNode.SelectNodes("class//property[@name='Filters']/class");
                    List<Guid> filterGuids = new List<Guid>();
                    if (filterNodes != null)
                    {
                        for (int i = 0; i < filterNodes.Count; i++)
                        {
                            try
                            {
                                // Filter ids in Filter class nodes are not stored inB{} format
                                Guid guid = Guid.Parse(filterNodes[i].InnerText); // Old filter id
                                // Only filters imported earlier are kept; unmapped ones are left
                                // out of the report rather than kept under their old ids.
                                if (_idsMap.ContainsKey(guid))
                                {
                                    Guid guidNew = _idsMap[guid];
                                    filterGuids.Add(guidNew);
                                }
                            }
                            catch
                            {
                                // Skip guids not parsable or present in filter
                            }
                        }
                    }

                    // Taken after the rewrites above, so the stored XML carries the new connection
                    // and filter ids.
                    string entitiesXml = entitiesNode.OuterXml;
                    

                    var report = new Report
                    {
                        App = _app,
                        Title = title,
                        Description = ExtractProp(node, "Description", ReplaceVars),
                        Created = DateTime.UtcNow,
                        TemplateFormat = templatetFormat,
                        ReportTypeId = type,
                        EntitiesXml = entitiesXml,
                        Enabled = true
                    };

                    // Add filters to report
                    foreach (Guid g in filterGuids)
                    {
                        // Index is the position in filterGuids, so the order of the Filters
                        // entries becomes the report's filter order: for mapped ids [A, B], A gets
                        // 0 and B gets 1.
                        report.AddFilter(new FilterToReport
                        {
                            Index = filterGuids.IndexOf(g),
                            Filter = _filtersMap[g]
                        });
                    }

                    // Reports without a template file, including every Excel report, are created
                    // without a stream.
                    if (templateFile == null)
                    {
                        report = ReportService.Create(report);
                    }
                    else
                    {
                        using (var fileStream = System.IO.File.OpenRead(templateFile))
                        {
                            report = ReportService.Create(report, fileStream);
                        }
                    }

                    // Recorded so the archive report id resolves to the new report.
                    SaveIds(id, report.Id);

                    LogInfoToResult($"Import report '{report.Title}'");

                    return report;
                }).ToDictionary(report => report.Id);

            // Counts only reports that were created; skipped ones appear as logged errors instead.
            Result.Stats.ImportedReports = _reportsMap.Count;

            // Flush the session now so that childs DB (charts ecc.) rows will have it own reportid fk
            SessionManager.GetCurrentSession().Flush();
        }

        #endregion

        #region Filters Import

        /// <summary>
        /// Creates one filter per TNSCFilter node, with its fields and their values. Each field's
        /// source connection must already be in _idsMap and _connectionsMap, so the connections
        /// must have been imported first.
        /// </summary>
        private void CreateFilters()
        {
            LogInfoToResult("Importing filters");

            var session = SessionManager.GetCurrentSession();

            _filtersMap = this.ForeachNode("//property[@name='Filters']/class[@classname='TNSCFilter']",
                node =>
                {
                    Guid id = ExtractProp(node, "ID", Guid.Parse);

                    var filter = new Filter
                    {
                        Name = ExtractProp(node, "Label_", ReplaceVars),
                        Description = ExtractProp(node, "Description", ReplaceVars),
                        Enabled = true
                    };

                    _app.Add(filter);
                    // Saved before its fields so NHibernate assigns the filter its id, which
                    // SaveIds records below.
                    session.Save(filter);

                    // The nested ForeachNode has its own catch, so a failing field is logged and
                    // left out while the filter itself is still imported.
                    var fields = ForeachNode(node, "properties/property[@name='Fields']/class", nodeField =>
                    {
                        XmlNode fieldSource = nodeField.SelectSingleNode("properties/property[@name='SourceField']/class");
                        Guid idConn = ExtractProp(fieldSource, "DatabaseConnectionID", Guid.Parse);

                        // Throws KeyNotFoundException when the field's connection was not
                        // imported, which skips just this field.
                        Guid connID = _idsMap[idConn];

                        DataConnection conn = _connectionsMap[connID];

                        // The source's Description becomes QvId and its Label_ becomes the field
                        // name; neither goes through ReplaceVars, unlike the filter's own name.
                        string Id = ExtractProp(fieldSource, "Description", s => s);
                        string name = ExtractProp(fieldSource, "Label_", s => s);

                        var field = new FilterField
                        {
                            Name = name,
                            Description = "",
                            QvId = Id,
                            DataConnection = conn
                        };

                        filter.AddFilterField(field);

                        // Add values
                        ForeachNode(nodeField, "properties/property[@name='Values']/class", valueNode =>
                        {
                            // A missing IsNumeric or Evaluate property counts as false; any other
                            // text must parse as a boolean, or the value is skipped.
                            var isNumeric = ExtractProp(valueNode, "IsNumeric", v => v != null ? Boolean.Parse(v) : false);
                            // Numeric values store the Number property while DisplayValue always
                            // keeps Value: Number "42" with Value "Forty-two" gives Value "42" and
                            // DisplayValue "Forty-two".
                            var val = isNumeric
                                ? ExtractProp(valueNode, "Number", v => v)
                                : ExtractProp(valueNode, "Value", v => v);

                            var displayVal = ExtractProp(valueNode, "Value", v => v);
                            var evaluate = ExtractProp(valueNode, "Evaluate", v => v != null ? Boolean.Parse(v) : false);

                            var value = new FilterFieldValue
                            {
                                DisplayValue = displayVal,
                                Value = val,
                                IsNumeric = isNumeric,
                                Evaluate = evaluate
                            };

                            field.AddFilterFieldValue(value);

                            return value;
                        });

                        return field;
                    });

                    // Fields and values are saved only after all of them are built and linked to
                    // the filter; only fields that were built without error reach this list.
                    fields.ForEach(field =>
                    {
                        session.Save(field);
                        foreach (var value in field.Values)
                        {
                            session.Save(value);
                        }
                        
                    });
                    
                    SaveIds(id, filter.Id);

                    LogInfoToResult($"Import filter '{filter.Name}' with {fields.Count} fields");

                    return filter;

                }).ToDictionary(f => f.Id);

            Result.Stats.ImportedFilters = _filtersMap.Count;

            // Flush the session now so that childs DB (charts ecc.) rows will have it own filterid fk
            SessionManager.GetCurrentSession().Flush();
            
        }

        #endregion

        /// <summary>
        /// Reads the inner text of the child properties/property element with the given name. When
        /// that element is missing the transform receives null, so each caller's transform decides
        /// whether absence means a default or an exception.
        /// </summary>
        private T ExtractProp<T>(XmlNode node, string propName, Func<string, T> transform)
        {
            XmlNode propNode = node.SelectSingleNode(String.Format("properties/property[@name='{0}']", propName));
            if (propNode == null)
            {
                return transform(null);
            }
            return transform(propNode.InnerText);
        }

        /// <summary>
        /// Removes the unpacked archive, templates included, so it must come after every step that
        /// reads from it.
        /// </summary>
        private void CleanUp()
        {
            Directory.Delete(_unpackDirectory, true);
        }

        private void CreateApp()
        {
            var app = new App
            {
                Name = Settings.AppName,
                Description = "Imported app",
                Enabled = true
            };
            _app = AppService.Create(app);
            Result.AppId = _app.Id;

            // Flushed so the app row is written before the filters and reports that reference it
            // are saved.
            SessionManager.GetCurrentSession().Flush();

            LogInfoToResult($"Create app '{app.Name}'");
        }

        /// <summary>
        /// A repeated archive id keeps its first repository id.
        /// </summary>
        private void SaveIds(Guid origId, Guid repoId)
        {
            if (!_idsMap.ContainsKey(origId))
            {
                _idsMap.Add(origId, repoId);
            }
        }

        /// <summary>
        /// Maps each node matched by xpath under root; a null argument or no match gives an empty
        /// list. An exception from map is logged as an error and that node is omitted, so the list
        /// can be shorter than the match count.
        /// </summary>
        private List<TE> ForeachNode<TE>(XmlNode root, string xpath, Func<XmlNode, TE> map) where TE : class
        {
            if (map == null || xpath == null || root == null)
            {
                return new List<TE>();
            }

            var nodeList = root.SelectNodes(xpath);

            if (nodeList == null || nodeList.Count == 0)
            {
                return new List<TE>();
            }

            var result = new List<TE>();
            for (int i = 0; i < nodeList.Count; i++)
            {
                try
                {
                    TE te = map(nodeList[i]);
                    result.Add(te);


                }
                catch (Exception ex)
                {
                    LogErrorToResult(ex.Message);
                }
            }
            return result;
        }

        /// <summary>
        /// Same as above, rooted at the whole app.nsq document.
        /// </summary>
        private List<TE> ForeachNode<TE>(string xpath, Func<XmlNode, TE> map) where TE : class
        {
            return ForeachNode(_nsqXmlDoc, xpath, map);
        }

        /// <summary>
        /// Gathers, as text, the connection ids and filter ids referenced by reports and filter
        /// fields; the sets merge ids that several reports share.
        /// </summary>
        private void ComputeRequiredDepedendencies()
        {
            HashSet<string> resourcesIds = new HashSet<string>();
            HashSet<string> filtersIds = new HashSet<string>();

            // Extract connections ids from reports
            var dataConnectionFromReports = ExtractIds("//property[@name='OfficeReports']/class[@classname='TNSCOfficeReport']//property[@name='DatabaseConnectionID']");
            resourcesIds.UnionWith(dataConnectionFromReports);

            // Extract filter ids from reports node 
            var datafitlterFromReports = ExtractIds("//property[@name='OfficeReports']/class[@classname='TNSCOfficeReport']/properties/property[@name='Filters']/class");
            // Extract filter ids from report filters
            filtersIds.UnionWith(datafitlterFromReports);

            resourcesIds.UnionWith(datafitlterFromReports);

            // Here the id is the value attribute of the entry, not the element text.
            var dataFilterFromReportProperies = ExtractIds("//property[@name='Properties']/values/value[@key='ixroraapplication.filterid']", n => n.Attributes["value"].InnerText);
            filtersIds.UnionWith(dataFilterFromReportProperies);

            resourcesIds.UnionWith(dataFilterFromReportProperies);


            // Extract connection from filter fields
            var datafitlterFromFilterFields = ExtractIds("//property[@name='Filters']/class[@classname='TNSCFilter']/properties/property[@name='Fields']/class[@classname='TNSCField']/properties/property[@name='SourceField']/class/properties/property[@name='DatabaseConnectionID']");
            resourcesIds.UnionWith(datafitlterFromFilterFields);
        }

        private void Init()
        {
            // Unzip the interchange file
            _unpackDirectory = FileUtils.CreateTmpDirectory();
            // A trailing separator is added so the prefix check below cannot match a sibling
            // folder whose name starts the same way, such as tmp12 against a root of tmp1.
            string unpackRoot = Path.GetFullPath(_unpackDirectory);
            if (!unpackRoot.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                unpackRoot += Path.DirectorySeparatorChar;
            }
            using (ZipArchive archive = new ZipArchive(Settings.InterchangeFileStream, ZipArchiveMode.Read))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    // An entry named like ../x.txt resolves outside unpackRoot and is rejected
                    // before anything is written.
                    string destinationPath = Path.GetFullPath(Path.Combine(unpackRoot, entry.FullName));
                    if (!destinationPath.StartsWith(unpackRoot, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new InvalidOperationException($"Archive entry '{entry.FullName}' is outside of the unpack directory");
                    }
                    // Overwrites existing files; the entry's folder is made first, for entries
                    // inside subfolders such as templates, and a folder's own entry is no file.
                    Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));
                    if (entry.Name.Length > 0) entry.ExtractToFile(destinationPath, true);
                }
            }

            // Acquire the resources directories and the file for requiredprovisioning
            _nsqFilePath = Path.Combine(_unpackDirectory, "app.nsq");
            // These are fixed names inside the archive: app.nsq holds the app XML, system.ini and
            // app.ini are the variable files given to the resolver, and templates holds the report
            // templates.
            _systemVarsIniFilePath = Path.Combine(_unpackDirectory, "system.ini");
            _environmentVarsIniFilePath = Path.Combine(_unpackDirectory, "app.ini");
            _templatesDir = Path.Combine(_unpackDirectory, "templates");

            // Load nsq document
            using (var nsqFileStream = System.IO.File.OpenRead(_nsqFilePath))
            {
                _nsqXmlDoc = NsqUtils.OpenNsqAsXmlDocument(nsqFileStream);
            }

            // Built from the document and both ini files; every later ReplaceVars call uses its
            // mapping.
            _variablesResolver = new AppImportVariableResolver(_nsqXmlDoc, _systemVarsIniFilePath, _environmentVarsIniFilePath);

            // One "%name% -> value" line per mapping entry.
            var varsMapAsString = String.Join("\n", _variablesResolver.VarsMap.Select(pair => $"%{pair.Key}% -> {pair.Value}"));
            LogInfoToResult("Variables will be replaced using the following mapping: \n" + varsMapAsString);
        }

        /// <summary>
        /// Returns the distinct strings that extractor gives for each node matched in app.nsq, by
        /// default each node's inner text.
        /// </summary>
        private HashSet<string> ExtractIds(string xpath, Func<XmlNode, string> extractor = null)
        {
            if (extractor == null)
            {
                extractor = n => n.InnerText;
            }

            var nodes = _nsqXmlDoc.SelectNodes(xpath);
            if (nodes == null)
            {
                return new HashSet<string>();
            }

            HashSet<string> ret = new HashSet<string>();

            for (int i = 0; i < nodes.Count; i++)
            {
                ret.Add(extractor(nodes[i]));
            }

            return ret;
        }
    }
}
