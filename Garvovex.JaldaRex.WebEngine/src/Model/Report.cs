/*
 * Defines report data objects that share BareReport's common fields through inheritance. Report
 * adds filters, cycle fields and a variable sequence, and ReportWithAvailableOutputFormats adds
 * only a list of format names. ReportImport and its helper types describe a report being brought
 * into a target app, with fields for matching each data connection and the template tree and
 * entities carried as strings. The only computed member is ReportImportVariable's SourceId.
 */
using System;
using System.Collections.Generic;

namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class BareReport
    {
        public Guid Id { get; set; }
        public int Version { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public int? Size { get; set; }
        public NodaTime.LocalDateTime Created { get; set; }
        public NodaTime.LocalDateTime LastUpdate { get; set; }
        public string ReportTypeId { get; set; }
        public Guid TemplateFileId { get; set; }
        public string Status { get; set; }
        public Guid AppId { get; set; }
        public string AppName { get; set; }
        public bool Enabled { get; set; }
        public bool OnDemandEnabled { get; set; }
        public string TemplateEditArgs { get; set; }
        public string LoginUser { get; set; }
        public bool IsCacheAvailable { get; set; }
        public IxroRaEntity IxroRaEntity { get; set; }
        public string EmptyStrategy { get; set; }
        public bool HasCycle { get; set; }
    }

    public class Report : BareReport
    {
        public IList<BareFilter> Filters { get; set; }
        /// <summary>
        /// Starts Filters and CycleFields as empty lists, so a new Report can be enumerated or
        /// added to without null checks; assigning null later removes that guarantee.
        /// </summary>
        public Report()
        {
            Filters = new List<BareFilter>();
            CycleFields = new List<ReportCycleField>();
        }

        public bool HasDynamicName { get; set; }
        public VariableSequence VariableSequence { get; set; }
        public string DynamicName { get; set; }
        public IList<ReportCycleField> CycleFields { get; set; }

    }

    public class ReportWithAvailableOutputFormats : BareReport
    {
        public List<string> AvailableFormats { get; set; }
    }

    /// <summary>
    /// Its lists, including Filters and CycleFields, are not initialised and stay null until
    /// assigned, unlike in Report. They use import-specific item types and are separate from
    /// Report's members of the same names.
    /// </summary>
    public class ReportImport : BareReport
    {
        public List<ImportFilter> Filters { get; set; }
        public List<ImportFilter> ObjectFilters { get; set; }
        public List<ReportImportDataConnection> DataConnections { get; set; }
        public List<ReportImportCycleField> CycleFields { get; set; }
        /// <summary>
        /// Declared virtual here so a subclass can override it; Report's HasDynamicName is a
        /// separate, non-virtual property.
        /// </summary>
        public virtual bool HasDynamicName { get; set; }
        public ReportImportVariableSequence VariableSequence { get; set; }
        public Guid TargetAppId { get; set; }
        public string TargetAppName { get; set; }
        public Guid TargetReportId { get; set; }
        public string TemplateTree { get; set; }
        public string EntitiesXml { get; set; }
        /// <summary>
        /// This declaration hides the base IxroRaEntity, so the value read depends on the
        /// static type of the reference.
        /// </summary>
        public ReportImportIxroRaEntity IxroRaEntity { get; set; }
    }

    public class ReportImportDataConnection
    {
        public Guid Id { get; set; }
        public int Version { get; set; }
        public string Name { get; set; }
        public Guid MatchingConnectionId { get; set; }
        public string MatchingConnectionName { get; set; }
    }

    public class ReportCycleField
    {
        public Guid Id { get; set; }
        public string QvId { get; set; }
        public Guid ReportId { get; set; }
        public Guid DataConnectionId { get; set; }
    }

    public class ReportImportVariable
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool IsSystem { get; set; }
        public string VariableType { get; set; }
        public string Value { get; set; }
        public string EntityName { get; set; }
        public string PropertyName { get; set; }
        public bool DeletedFromDocument { get; set; }
        public ReportImportDataConnection DataConnection { get; set; }
        public string Format { get; set; }

        /// <summary>
        /// Built on each read by putting V and one backslash before Name, so the Name Region gives
        /// V\Region; a null Name gives just V\ because string concatenation treats null as empty.
        /// </summary>
        public string SourceId
        {
            get { return "V\\" + Name; }
        }
    }

    public class ReportImportVariableSequence
    {
        public Guid Id { get; set; }
        /// <summary>
        /// A public field rather than a property, left null until assigned.
        /// </summary>
        public IList<ReportImportOrderedVariable> Variables;
    }

    public class ReportImportOrderedVariable
    {
        public Guid Id { get; set; }
        public ReportImportVariable Variable { get; set; }
    }

    public class ReportImportIxroRaEntity
    {
        public virtual Guid Id { get; set; }
        public virtual string QvId { get; set; }
        public virtual string Name { get; set; }
        public virtual string ObjectType { get; set; }
        public virtual bool DeletedFromDocument { get; set; }
        public virtual ReportImportDataConnection DataConnection { get; set; }
    }

    /// <summary>
    /// Refers to its connection through a ReportImportDataConnection object, where ReportCycleField
    /// holds only the connection's Guid.
    /// </summary>
    public class ReportImportCycleField
    {
        public virtual Guid Id { get; set; }
        public virtual string QvId { get; set; }
        public virtual ReportImportDataConnection DataConnection { get; set; }
    }
}
