/*
 * Builds an XML document in memory from registered data connections, filters and office reports,
 * then writes it to a stream after a fixed binary preamble. Callers register items through the
 * chaining Add methods, each of which returns the same builder, and call Write once everything is
 * registered. Write checks its preconditions, emits the preamble, loads the root template, and
 * then for each connection, filter and report fills a copy of the matching per-item template
 * through SetProperty before appending it under the named list property. Items are numbered by
 * their zero-based position through the class "name" attribute, and every report points at the
 * first registered connection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Garvovex.JaldaRex.Common.Model;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.Printing;

namespace Garvovex.JaldaRex.Repo.Utils
{
    /// <summary>
    /// Generates NSQ file content in memory and writes it to a stream
    /// </summary>
    public class NsqFileBuilder
    {
        /// <summary>
        /// Kept in insertion order: Write refuses to run while this is empty, and
        /// CreateReportXmlNode uses its first entry as the DatabaseConnectionID of every report.
        /// </summary>
        private readonly IList<DataConnection> _connections = new List<DataConnection>();
        /// <summary>
        /// Turns the raw connection string stored on each DataConnection into a ConnectionString
        /// object, which CreateConnectionXmlNode renders in its Nsq format.
        /// </summary>
        private readonly Func<string, ConnectionString> _connectionStringFactory;
        private readonly List<Filter> _filters = new List<Filter>();
        /// <summary>
        /// Fixed bytes that are copied verbatim to the very start of the stream, ahead of the UTF-8
        /// XML document.
        /// </summary>
        private readonly byte[] _preamble = new byte[] { 0x4E, 0x53, 0x43, 0x30, 0x2E, 0x30, 0x2E, 0x30, 0x31, 0x00, 0x00, 0x02, 0x00, 0x01, 0x00, 0x0E, 0x00, 0x19, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        private readonly List<Report> _reports = new List<Report>();
        private readonly IStringCipher _stringCipher;
        /// <summary>
        /// Root document: Write finds the DatabaseConnections, Filters and OfficeReports properties
        /// by name and appends item fragments under them, while the other list properties are left
        /// as they are here.
        /// </summary>
        private const string NsqXmlTemplate =
            @"<?xml version=""1.0"" encoding=""UTF-8""?>
            <classes>
	            <class classname=""TNSCScheduler"" name=""NSC0.0.01"">
		            <properties>
			            <property name=""ID"" type=""UString""></property>
			            <property name=""Name"" type=""UString""/>
			            <property name=""Description"" type=""UString""/>
			            <property name=""Label_"" type=""UString""/>
                        <property name=""DatabaseConnections"" type=""XMLSerializable"" class=""TNSCDatabaseConnectionList"" />
                        <property name=""Destinations"" type=""XMLSerializable"" class=""TNSCDestinationList"" />
                        <property name=""EnvironmentVariables"" type=""XMLSerializable"" class=""TNSCEnvironmentVariableList"" />
                        <property name=""LinkedFields"" type=""XMLSerializable"" class=""TNSCLinkedFieldList"" />
                        <property name=""Conditions"" type=""XMLSerializable"" class=""TNSCConditionList"" />
                        <property name=""Filters"" type=""XMLSerializable"" class=""TNSCFilterList"" />
                        <property name=""Roles"" type=""XMLSerializable"" class=""TNSCRoleList"" />
                        <property name=""Users"" type=""XMLSerializable"" class=""TNSCUserList"" />
                        <property name=""UserImports"" type=""XMLSerializable"" class=""TNSCUserImportList"" />
                        <property name=""Groups"" type=""XMLSerializable"" class=""TNSCGroupList"" />
                        <property name=""GarvovexReports"" type=""XMLSerializable"" class=""TNSCGarvovexReportList"" />
                        <property name=""Reports"" type=""XMLSerializable"" class=""TNSCReportList"" />
                        <property name=""OfficeReports"" type=""XMLSerializable"" class=""TNSCOfficeReportList"" />
                        <property name=""Tasks"" type=""XMLSerializable"" class=""TNSCTaskList"" />
                        <property name=""Jobs"" type=""XMLSerializable"" class=""TNSCJobList"" />
                        <property name=""Schedules"" type=""XMLSerializable"" class=""TNSCScheduleList"" />
                        <property name=""GarvovexReportsConverted"" type=""Enumeration"">True</property>
			            <property name=""GarvovexReportsConvertShowed"" type=""Enumeration"">True</property>
		            </properties>
	            </class>
            </classes>";
        /// <summary>
        /// Per-connection fragment whose class "name" is overwritten with the connection's index;
        /// only ID, Label_, ConnectionString and ServerConnection are filled, so the other
        /// properties are written empty.
        /// </summary>
        private const string ConnectionXmlTemplate =
@"<class classname=""TNSCDatabaseConnection"" name=""0"">
	            <properties>
		            <property name=""ID"" type=""UString"" />
		            <property name=""Name"" type=""UString"" />
		            <property name=""Description"" type=""UString"" />
		            <property name=""Label_"" type=""UString"" />
		            <property name=""Analyses"" type=""XMLSerializable"" class=""TNSCAnalysisList""/>
		            <property name=""UserID"" type=""UString"" />
		            <property name=""Password"" type=""UString"" />
		            <property name=""ConnectionString"" type=""UString"" />
		            <property name=""ServerName"" type=""UString"" />
		            <property name=""ServerConnection"" type=""Enumeration"" />
		            <property name=""ExtendedDescription"" type=""UString"" />
                    <property name=""ClearActiveSelections"" type=""Enumeration"">True</property>
	            </properties>
            </class>";
        /// <summary>
        /// Per-filter fragment; its Fields property receives one field fragment per entry in the
        /// filter's Fields.
        /// </summary>
        private const string FilterXmlTemplate =
            @"<class classname=""TNSCFilter"" name=""0"">
				<properties>
					<property name=""ID"" type=""UString"" />
					<property name=""Name"" type=""UString"" />
					<property name=""Description"" type=""UString"" />
					<property name=""Label_"" type=""UString"" />
					<property name=""Fields"" type=""XMLSerializable"" class=""TNSCFieldList"" />
					<property name=""Variables"" type=""XMLSerializable"" class=""TNSCVariableList"" />
					<property name=""BookmarkLinks"" type=""XMLSerializable"" class=""TNSCBookmarkLinkList"" />
				</properties>
			</class>";
        
        /// <summary>
        /// The nested SourceField class is filled by calling SetProperty on the SourceField
        /// property node itself, because SetProperty's relative path then reaches the inner class.
        /// </summary>
        private const string FilterFieldXmlTemplate = 
            @"<class classname=""TNSCField"" name=""0"">
				<properties>
					<property name=""ID"" type=""UString"" />
					<property name=""Name"" type=""UString"" />
					<property name=""Description"" type=""UString"" />
					<property name=""Label_"" type=""UString"" />
					<property name=""Values"" type=""XMLSerializable"" class=""TNSCValueList"" />
					<property name=""SourceField"" type=""Object"" class=""TNSCSourceField"">
						<class classname=""TNSCSourceField"" name=""SourceField"">
							<properties>
								<property name=""ID"" type=""UString"" />
								<property name=""Name"" type=""UString"" />
								<property name=""Description"" type=""UString"" />
								<property name=""Label_"" type=""UString"" />
								<property name=""DatabaseConnectionID"" type=""UString"" />
							</properties>
						</class>
					</property>
				</properties>
			</class>";

        private const string FilterFieldValueXmlTemplate =
            @"<class classname=""TNSCValue"" name=""0"">
				<properties>
					<property name=""ID"" type=""UString"" />
					<property name=""Name"" type=""UString"" />
					<property name=""Description"" type=""UString"" />
					<property name=""Label_"" type=""UString"" />
					<property name=""Value"" type=""UString"" />
					<property name=""Number"" type=""Double"" />
                    <property name=""IsNumeric"" type=""Enumeration"">True</property>
                </properties>
			</class>";

        /// <summary>
        /// Per-report fragment; the content of Entities is replaced wholesale with the report's own
        /// entities XML.
        /// </summary>
        private const string OfficeReportXmlTemplate =
@"<class classname=""TNSCOfficeReport"" name=""0"">
				<properties>
					<property name=""ID"" type=""UString""/>
					<property name=""Name"" type=""UString""/>
					<property name=""Description"" type=""UString""/>
					<property name=""Label_"" type=""UString""/>
					<property name=""DatabaseConnectionID"" type=""UString""/>
					<property name=""ReportType"" type=""UString""/>
					<property name=""Entities"" type=""XMLSerializable"" class=""TNSCOfficeReportEntityList""/>
					<property name=""Filters"" type=""XMLSerializable"" class=""TNSCFilterReferenceList""/>
					<property name=""Conditions"" type=""XMLSerializable"" class=""TNSCConditionReferenceList""/>
					<property name=""Cycles"" type=""XMLSerializable"" class=""TNSCCycleList""/>
					<property name=""CycleField"" type=""UString""/>
					<property name=""CycleFieldName"" type=""UString""/>
					<property name=""DirectoryTemplateXls"" type=""UString""/>
					<property name=""DirectoryResult"" type=""UString""/>
					<property name=""Template"" type=""UString""/>
					<property name=""FileResult"" type=""UString""/>
					<property name=""DynamicNamings"" type=""XMLSerializable"" class=""TNSCDynamicNamingList""/>
					<property name=""DynamicNamingSeparator"" type=""UString"">_</property>
				</properties>
			</class>";

        public NsqFileBuilder(IStringCipher stringCipher, Func<string, ConnectionString> connectionStringFactory)
        {
            _stringCipher = stringCipher;
            _connectionStringFactory = connectionStringFactory;
        }

        /// <summary>
        /// AddReport, AddReports, Write and the template check all go through this property, so an
        /// override changes which list is both filled and written.
        /// </summary>
        protected virtual List<Report> Reports
        {
            get { return _reports; }
        }

        protected virtual List<Filter> Filters
        {
            get { return _filters; }
        }

        /// <summary>
        /// When null, report template paths are bare file names; otherwise they are combined under
        /// this directory.
        /// </summary>
        protected virtual string TemplatePath { get; set; }

        /// <summary>
        /// No duplicate check: adding a connection twice produces two connection nodes with the
        /// same ID.
        /// </summary>
        public virtual NsqFileBuilder Add(DataConnection connection)
        {
            _connections.Add(connection);

            return this;
        }

        /// <summary>
        /// Add JaldaRex's Data Connections collection to NSQ file
        /// </summary>
        public virtual NsqFileBuilder Add(IList<DataConnection> connections)
        {
            // Enumerating a null list throws NullReferenceException before anything is added.
            foreach (var con in connections)
            {
                _connections.Add(con);
            }

            return this;
        }

        public virtual NsqFileBuilder AddReport(Report report)
        {
            Reports.Add(report);

            return this;
        }

        public virtual NsqFileBuilder AddReports(IEnumerable<Report> reports)
        {
            // AddRange throws ArgumentNullException for a null sequence.
            Reports.AddRange(reports);

            return this;
        }

        public virtual NsqFileBuilder AddFilter(Filter filter)
        {
            Filters.Add(filter);

            return this;
        }

        public virtual NsqFileBuilder AddFilters(IEnumerable<Filter> filters)
        {
            Filters.AddRange(filters);

            return this;
        }

        public virtual NsqFileBuilder SetTemplatePath(string templatePath)
        {
            TemplatePath = templatePath;

            return this;
        }

        /// <summary>
        /// Both checks run before any byte is written, so a failed check leaves the stream
        /// untouched; filters and reports may be empty.
        /// </summary>
        public void Write(Stream stream)
        {
            if (_connections.Count == 0)
                throw new Exception("At least a connection is required");

            // TrueForAll returns true for an empty list, so zero reports passes; the check also
            // makes the later TemplateFormat.Value reads in CreateReportXmlNode succeed.
            if (!Reports.TrueForAll(r => r.TemplateFormat.HasValue))
                throw new Exception("At least a report has not a template set");

            // From here on, an exception, such as an unsupported report type or invalid entities
            // XML, leaves only the preamble in the stream, because the XML is serialized at the
            // very end.
            WritePreamble(stream);

            var nsqDoc = new XmlDocument();

            nsqDoc.LoadXml(NsqXmlTemplate);

            var connectionsNode = nsqDoc.SelectSingleNode("//property[@name='DatabaseConnections']");

            // Each list gets its own zero-based index written to the class "name" attribute, so
            // the first connection is "0" and the second "1", and the index restarts at zero for
            // filters and again for reports.
            var counter = 0;
            foreach (var conn in _connections)
            {
                CreateConnectionXmlNode(connectionsNode, counter, conn);
                
                counter++;
            }

            var filtersNode = nsqDoc.SelectSingleNode("//property[@name='Filters']");
            counter = 0;
            foreach (var filter in _filters)
            {
                CreateFilterXmlNode(filtersNode, counter, filter);
                
                counter++;
            }

            var reportsNode = nsqDoc.SelectSingleNode("//property[@name='OfficeReports']");
            counter = 0;
            foreach (var report in Reports)
            {
                CreateReportXmlNode(reportsNode, counter, report);

                counter++;
            }

            // The writer continues on the same stream right after the preamble, and no indentation
            // is added; Flush pushes the buffered XML into the stream, and this method neither
            // closes nor disposes it.
            var writer = new XmlTextWriter(stream, Encoding.UTF8){Formatting = Formatting.None};
            nsqDoc.WriteTo(writer);
            writer.Flush();
        }

        private void CreateConnectionXmlNode(XmlNode parent, int index, DataConnection conn)
        {
            // The template is parsed into a fragment owned by the target document, so its nodes
            // can be appended under parent without importing.
            var connectionNode = parent.OwnerDocument.CreateDocumentFragment();
            connectionNode.InnerXml = ConnectionXmlTemplate;
            connectionNode.SelectSingleNode("/class").Attributes["name"].Value = index.ToString(CultureInfo.InvariantCulture);

            // Format "B" wraps the GUID in braces, and it is upper-cased, e.g.
            // {3F2504E0-4F89-11D3-9A0C-0305E82C3301}; every ID in the output uses this form.
            SetProperty(connectionNode, "ID", conn.Id.ToString("B").ToUpperInvariant());
            SetProperty(connectionNode, "Label_", conn.Name);
            var connectionString = _connectionStringFactory(conn.ConnectionString);
            SetProperty(connectionNode, "ConnectionString", connectionString.ToString(Printing.ConnectionStringFormat.Nsq));
            // Always written as "False", regardless of the connection.
            SetProperty(connectionNode, "ServerConnection", "False");

            // Appending a fragment moves its child class element under parent; the fragment itself
            // is not kept.
            parent.AppendChild(connectionNode);
        }

        private void CreateFilterXmlNode(XmlNode parent, int index, Filter filter)
        {
            var filterNode = parent.OwnerDocument.CreateDocumentFragment();
            filterNode.InnerXml = FilterXmlTemplate;
            filterNode.SelectSingleNode("/class").Attributes["name"].Value = index.ToString(CultureInfo.InvariantCulture);

            // Name and Label_ both receive the filter's Name.
            SetProperty(filterNode, "ID", filter.Id.ToString("B").ToUpperInvariant());
            SetProperty(filterNode, "Name", filter.Name);
            SetProperty(filterNode, "Label_", filter.Name);
            SetProperty(filterNode, "Description", filter.Description);

            var filterFieldsNode = filterNode.SelectSingleNode("//property[@name='Fields']");
            var counter = 0;

            // A null Fields collection throws here, and field indexes restart at zero for each
            // filter.
            foreach (var filterField in filter.Fields)
            {
                CreateFilterFieldXmlNode(filterFieldsNode, counter, filterField);

                counter++;
            }

            parent.AppendChild(filterNode);
        }

        private void CreateFilterFieldXmlNode(XmlNode parent, int index, FilterField field)
        {
            var fieldNode = parent.OwnerDocument.CreateDocumentFragment();
            fieldNode.InnerXml = FilterFieldXmlTemplate;
            fieldNode.SelectSingleNode("/class").Attributes["name"].Value = index.ToString(CultureInfo.InvariantCulture);

            SetProperty(fieldNode, "ID", field.Id.ToString("B").ToUpperInvariant());
            SetProperty(fieldNode, "Name", field.Name);
            SetProperty(fieldNode, "Label_", field.Name);
            SetProperty(fieldNode, "Description", field.Description);

            // NOTE: Garvovex dashboards (IxroRa and SelneTro)
            // are no connection independant (at least in the current stage) thus the NSQ should
            // contain a Source Field related to the data source we are using

            // NOTE 2: between QV#Ids and QV Names I've chosen to use the latter as I believe that may save
            // some manual edit required after pushing build changes (like connection string update or name)
            // It should also help during debug sessions
            var sourceFieldNode = fieldNode.SelectSingleNode("/class/properties/property[@name='SourceField']");
            // A fresh GUID on every call, so the source field IDs differ between two Write calls
            // even for identical input.
            SetProperty(sourceFieldNode, "ID", Guid.NewGuid().ToString("B").ToUpperInvariant());
            SetProperty(sourceFieldNode, "Name", field.Name);
            SetProperty(sourceFieldNode, "Label_", field.Name);
            // Description carries the field's QvId; the field's DataConnection must be non-null or
            // the next line throws.
            SetProperty(sourceFieldNode, "Description", field.QvId);
            // Links the source field to the field's own connection; nothing checks that this
            // connection was registered in the builder.
            SetProperty(sourceFieldNode, "DatabaseConnectionID", field.DataConnection.Id.ToString("B").ToUpperInvariant());

            parent.AppendChild(fieldNode);
        }

        private void CreateReportXmlNode(XmlNode parent, int index, Report report)
        {
            string reportPath;
            // The file name is the report ID in format "N" (32 hex digits, no braces or hyphens)
            // followed by whatever ToFileExtensionWithDot returns; Path.Combine puts it under
            // TemplatePath when one is set.
            if (TemplatePath == null)
            {
                reportPath = report.Id.ToString("N") + report.TemplateFormat.Value.ToFileExtensionWithDot();
            }
            else
            {
                reportPath = Path.Combine(TemplatePath,
                    report.Id.ToString("N") + report.TemplateFormat.Value.ToFileExtensionWithDot());
            }

            var reportNode = parent.OwnerDocument.CreateDocumentFragment();
            reportNode.InnerXml = OfficeReportXmlTemplate;
            reportNode.SelectSingleNode("/class").Attributes["name"].Value = index.ToString(CultureInfo.InvariantCulture);

            SetProperty(reportNode, "ID", report.Id.ToString("B").ToUpperInvariant());
            SetProperty(reportNode, "Name", report.Title);
            SetProperty(reportNode, "Label_", report.Title);
            SetProperty(reportNode, "Description", report.Description);
            // Every report references the first registered connection, whatever connections its
            // filters use.
            SetProperty(reportNode, "DatabaseConnectionID", _connections.First().Id.ToString("B").ToUpperInvariant());
            SetProperty(reportNode, "ReportType", GetNsqReportType(report));
            SetProperty(reportNode, "Template", reportPath);

            // Import entitites sections
            // first be sure to get a document fragment from the string value
            var entitiesDoc = parent.OwnerDocument.CreateDocumentFragment();
            // EntitiesXml must parse as an XML fragment, otherwise an XmlException is thrown after
            // the preamble is already written.
            entitiesDoc.InnerXml = report.EntitiesXml;
            //skip xml header for the first class
            var classElem = entitiesDoc.SelectSingleNode("/").ChildNodes.OfType<XmlElement>().First();
            // override entities xml path (to preserve std Office Report xml structure)
            if (classElem != null)
                reportNode.SelectSingleNode("//property[@name='Entities']").InnerXml = classElem.InnerXml;

            parent.AppendChild(reportNode);
        }

        /// <summary>
        /// Maps the report type to the string written into ReportType; any type not listed throws,
        /// which aborts Write partway.
        /// </summary>
        private string GetNsqReportType(Report report)
        {
            switch (report.ReportTypeId)
            {
                case ReportTypeId.Excel:
                    return "xlsx";
                case ReportTypeId.Word:
                    return "docx";
                case ReportTypeId.PowerPoint:
                    return "pptx";
                case ReportTypeId.PixelPerfect:
                    return "npx";
                case ReportTypeId.Html:
                    return "html";
                case ReportTypeId.GarvovexEntity:
                    return "something";
                default:
                    throw new Exception("Unsupported report type");
            }
        }

        /// <summary>
        /// The path is relative to node: from a fragment it reaches the top-level class, and from
        /// the SourceField property it reaches the nested class. A name with no matching property
        /// gives a null node and a NullReferenceException; InnerText escapes the value as text.
        /// </summary>
        private void SetProperty(XmlNode node, string propertyName, string value)
        {
            node.SelectSingleNode(string.Format("class/properties/property[@name='{0}']", propertyName)).InnerText = value;
        }

        /// <summary>
        /// Must run before the XML writer touches the stream, so the preamble comes first.
        /// </summary>
        private void WritePreamble(Stream stream)
        {
            stream.Write(_preamble, 0, _preamble.Length);
        }
    }
}
