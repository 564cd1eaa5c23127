/*
 * Describes a report to import and how its parts map onto the target app. ReportImport carries
 * data connections, filters, object filters, cycle fields, a variable sequence and an entity.
 * ReportImportFilter, ReportImportFilterField and ReportImportFilterFieldValue each convert into
 * the persistent Filter, FilterField and FilterFieldValue. The conversion runs top-down, each call
 * receiving the parent object built by the previous step. Only ReportImport initialises its
 * collections; the other types' lists stay null until assigned.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Garvovex.Linq;
using Garvovex.JaldaRex.Common.Model;

namespace Garvovex.JaldaRex.Repo.Model.ImportExport
{
    public class ReportImport
    {
        private IList<ReportImportDataConnection> _connections;
        private IList<ReportImportFilter> _filters;
        private IList<ReportImportFilter> _objectFilters;
        private IList<ReportImportCycleField> _cycleFields;

        /// <summary>
        /// All four lists start empty so items can be added at once, but the setters can still
        /// replace them with null.
        /// </summary>
        public ReportImport()
        {
            _cycleFields = new List<ReportImportCycleField>();
            _connections = new List<ReportImportDataConnection>();
            _filters = new List<ReportImportFilter>();
            _objectFilters = new List<ReportImportFilter>();
        }

        public virtual Guid Id { get; set; }
        public virtual int Version { get; set; }

        public virtual string Title { get; set; }
        public virtual string Description { get; set; }

        public virtual string AppName { get; set; }

        public virtual Guid TargetAppId { get; set; }
        public virtual string TargetAppName { get; set; }
        public virtual Guid? TargetReportId { get; set; }

        public virtual DateTime Created { get; set; }
        public virtual DateTime LastUpdate { get; set; }

        public virtual bool Enabled { get; set; }
        public virtual bool Deleted { get; set; }
        public virtual bool OnDemandEnabled { get; set; }

        public virtual string ReportTypeId { get; set; }

        public virtual string EntitiesXml { get; set; }

        public virtual string TemplateTree { get; set; }

        public virtual IList<ReportImportDataConnection> DataConnections
        {
            get { return _connections; }
            set { _connections = value; }
        }

        public virtual IList<ReportImportFilter> Filters
        {
            get { return _filters; }
            set { _filters = value; }
        }

        public virtual IList<ReportImportFilter> ObjectFilters
        {
            get { return _objectFilters; }
            set { _objectFilters = value; }
        }

        public virtual IList<ReportImportCycleField> CycleFields
        { 
            get { return _cycleFields; } 
            set { _cycleFields = value; }
        }

        public virtual bool HasDynamicName { get; set; }
        public virtual bool HasCycle { get; set; }
    
        public ReportImportVariableSequence VariableSequence { get; set; }

        public ReportImportIxroRaEntity IxroRaEntity { get; set; }

        public virtual string EmptyStrategy { get; set; }

        /// <summary>
        /// The comparison is ordinal and case-sensitive against the enum member's name. A null
        /// ReportTypeId throws NullReferenceException here.
        /// </summary>
        public virtual bool IsGarvovexEntity
        {
            get { return ReportTypeId.Equals(Garvovex.JaldaRex.Common.Model.ReportTypeId.GarvovexEntity.ToString()); }
        }
    }

    public class ReportImportDataConnection
    {
        public virtual Guid Id { get; set; }

        public virtual int Version { get; set; }

        public virtual string Name { get; set; }

        public virtual Guid MatchingConnectionId { get; set; }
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

    public class ReportImportCycleField
    {
        public virtual Guid Id { get; set; }

        public virtual string QvId { get; set; }

        public virtual ReportImportDataConnection DataConnection { get; set; }
    }

    public class ReportImportFilter
    {
        public Guid Id { get; set; }

        public Guid MatchingFilterId { get; set; }

        public MatchOption MatchOption { get; set; }

        public int Version { get; set; }

        public string Name { get; set; }
        public string Description { get; set; }

        public bool Enabled { get; set; }

        public List<ReportImportFilterField> Fields { get; set; }

        /// <summary>
        /// Copies only Name, Description and Enabled and sets App; Id, Version, MatchingFilterId
        /// and Fields are not carried over. The fields are converted separately with
        /// ReportImportFilterField.ToField, which takes the Filter returned here.
        /// </summary>
        public Filter ToFilter(App app)
        {
            return new Filter
            {
                App = app,
                Description = Description,
                Enabled = Enabled,
                Name = Name
            };
        }
    }

    public class ReportImportFilterField
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        public string QvId { get; set; }

        public ReportImportDataConnection DataConnection { get; set; }

        public bool OverrideValues { get; set; }

        public IList<ReportImportFilterFieldValue> Values { get; set; }

        /// <summary>
        /// The caller passes the persistent DataConnection already resolved for this field; the
        /// ReportImportDataConnection on this object is not used. This method sets field.Filter but
        /// does not add the field to the filter's own collection.
        /// </summary>
        public FilterField ToField(DataConnection dataConnection, Filter filter)
        {
            var field = new FilterField
            {
                Name = Name,
                Description = Description,
                QvId = QvId,
                DataConnection = dataConnection,
                Filter = filter,
                OverrideValues = OverrideValues
            };

            // The field is built before its values because each value is created pointing at it. A
            // null Values list throws here.
            Values.Select(v => v.ToValue(field)).ForEach(field.AddFilterFieldValue);

            return field;
        }
    }

    public class ReportImportFilterFieldValue
    {
        public Guid Id { get; set; }
        public string Value { get; set; }
        public string DisplayValue { get; set; }

        public bool IsNumeric { get; set; }
        public bool Evaluate { get; set; }

        /// <summary>
        /// Id is not copied, so the new value gets its key when saved, and equality with existing
        /// values depends only on the four copied data fields.
        /// </summary>
        public FilterFieldValue ToValue(FilterField filterField)
        {
            return new FilterFieldValue
            {
                Value = Value,
                DisplayValue = DisplayValue,
                IsNumeric = IsNumeric,
                Evaluate = Evaluate,
                FilterField = filterField
            };
        }
    }

    /// <summary>
    /// Pairs an imported filter with the matching level found for it.
    /// </summary>
    public class FilterWithMatching
    {
        public ReportImportFilter Filter { get; set; }
        public Service.ImportExport.FilterMatchingLevel Matching { get; set; }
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
        public string Format { get; set; }
        public bool DeletedFromDocument { get; set; }
        public ReportImportDataConnection DataConnection { get; set; }

    }

    public class ReportImportVariableSequence
    {
        /// <summary>
        /// A public field rather than a property; it stays null until assigned.
        /// </summary>
        public IList<ReportImportOrderedVariable> Variables;

        public Guid Id { get; set; }

    }

    /// <summary>
    /// Wraps a variable in its own object, giving each entry of a ReportImportVariableSequence its
    /// own Id.
    /// </summary>
    public class ReportImportOrderedVariable
    {
        public Guid Id { get; set; }

        public ReportImportVariable Variable { get; set; }
    }
}
