/*
 * Models a report: its metadata, template, entity settings, dynamic naming and cycle settings,
 * plus the collections that refer to it. Those collections are publish task entries, published and
 * starred reports, filters, on-demand requests, cycle fields and entity filters. Each collection
 * starts empty in the constructor, and those with protected setters can be changed from outside
 * only through the Add and Remove methods or the list itself. These methods keep both sides of a
 * relation in step, either by setting the child's Report or by updating the filter's
 * EntitiesReports list for entity filters. Members are virtual so NHibernate can create
 * lazy-loading proxies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FluentNHibernate.Mapping;
using Garvovex.JaldaRex.Common.Model;
using Garvovex.Printing;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class Report : IHasLastUpdate
    {
        /// <summary>
        /// An XML Entities property element with no child nodes.
        /// </summary>
        public const string EmptyEntitiesXml = "<property name=\"Entities\" type=\"XMLSerializable\" class=\"TNSCOfficeReportEntityList\"/>";

        private IList<PublishReportTaskReport> _publishReportTaskReports;
        private IList<PublishedReport> _publishedReports;
        private IList<StarredPublishedReport> _starredPublishedReports;
        private IList<FilterToReport> _filters;
        private IList<OnDemandRequest> _onDemandRequests;
        private IList<Filter> _entitiesFilters;
        private IList<ReportCycleField> _cycleFields;

        /// <summary>
        /// Empty lists let the Add methods and callers iterate a new report before it is saved.
        /// </summary>
        public Report()
        {
            _publishedReports = new List<PublishedReport>();
            _publishReportTaskReports = new List<PublishReportTaskReport>();
            _starredPublishedReports = new List<StarredPublishedReport>();
            _filters = new List<FilterToReport>();
            _onDemandRequests = new List<OnDemandRequest>();
            _cycleFields = new List<ReportCycleField>();
            _entitiesFilters = new List<Filter>();
        }

        public virtual Guid Id { get; set; }
        public virtual int Version { get; set; }
        public virtual string Title { get; set; }
        /// <summary>
        /// The report's name, which is its title.
        /// </summary>
        public virtual string Name => Title;
        public virtual string Description { get; set; }
        public virtual string OriginalRef { get; set; }
        public virtual App App { get; set; }
        public virtual DateTime Created { get; set; }
        public virtual DateTime LastUpdate { get; set; }
        public virtual bool Enabled { get; set; }
        public virtual bool Deleted { get; set; }
        public virtual bool OnDemandEnabled { get; set; }
        public virtual IxroRaEntity IxroRaEntity { get; set; }
        public virtual ReportTypeId ReportTypeId { get; set; }
        public virtual TemplateFormat? TemplateFormat { get; set; }
        public virtual ImportReportTask ImportTask { get; set; }
        public virtual bool IsCacheAvailable { get; set; }
        public virtual string EntitiesXml { get; set; }
        public virtual string TemplateTree { get; set; }

        public virtual ContentNodeEmptyStrategy EmptyStrategy { get; set; }

        public virtual bool HasDynamicName { get; set; }
        public virtual VariableSequence VariableSequence { get; set; }
        /// <summary>
        /// Returns an empty string, not null, when no variable sequence is set, and otherwise the
        /// sequence's path form. HasDynamicName is not checked here.
        /// </summary>
        public virtual string DynamicName()
        {
            if (VariableSequence == null) { return string.Empty; }
            return VariableSequence.AsPath();
        }

        public virtual bool HasCycle { get; set; }

        public virtual IList<ReportCycleField> CycleFields
        {
            get { return _cycleFields; }
            protected set { _cycleFields = value; }
        }

        /// <summary>
        /// Skips a field already in the list (compared by Equals) and sets the back reference only
        /// after adding. RemoveCycleField clears the reference before removing.
        /// </summary>
        public virtual void AddCycleField(ReportCycleField cycleField)
        {
            if (CycleFields.Contains(cycleField)) {return;}
            CycleFields.Add(cycleField);
            cycleField.Report = this;
        }

        public virtual void RemoveCycleField(ReportCycleField cycleField)
        {
            if (!CycleFields.Contains(cycleField)) {return;}
            cycleField.Report = null;
            CycleFields.Remove(cycleField);
        }

        public virtual IList<OnDemandRequest> OnDemandRequests
        {
            get { return _onDemandRequests; }
            protected set { _onDemandRequests = value; }
        }

        public virtual IList<PublishedReport> PublishedReports
        {
            get { return _publishedReports; }
            protected set { _publishedReports = value; }
        }

        public virtual IList<StarredPublishedReport> StarredPublishedReports
        {
            get { return _starredPublishedReports; }
            protected set { _starredPublishedReports = value; }
        }

        public virtual IList<PublishReportTaskReport> PublishReportTaskReports
        {
            get { return _publishReportTaskReports; }
            protected set { _publishReportTaskReports = value; }
        }

        public virtual File TemplateFile { get; set; }

        public virtual IList<FilterToReport> Filters
        {
            get { return _filters; }
            protected set { _filters = value; }
        }

        /// <summary>
        /// A link counts as a duplicate when an existing entry has the same filter Id and points at
        /// a report with this report's Id. Entries added here always point at this report, so in
        /// practice the filter Id decides. For example, a second link to the same filter returns
        /// without any change. filter.Filter and each entry's Filter and Report must not be null.
        /// </summary>
        public virtual void AddFilter(FilterToReport filter)
        {
            if (Filters.Any(f => f.Filter.Id == filter.Filter.Id && f.Report.Id == this.Id)) { return; }
           
            Filters.Add(filter);
            filter.Report = this;
        }

        /// <summary>
        /// Only drops the link from the list; the link's Report stays set.
        /// </summary>
        public virtual void RemoveFilter(FilterToReport filter)
        {
            if(!Filters.Contains(filter)) {return;}
            Filters.Remove(filter);
        }

        public virtual IList<Filter> EntitiesFilters
        {
            get { return _entitiesFilters; }
            protected set { _entitiesFilters = value; }
        }

        /// <summary>
        /// No membership check is made, so each call appends the filter to EntitiesFilters and this
        /// report to filter.EntitiesReports.
        /// </summary>
        public virtual void AddEntitiesFilter(Filter filter)
        {
            EntitiesFilters.Add(filter);
            filter.EntitiesReports.Add(this);
        }

        /// <summary>
        /// When the filter is not in EntitiesFilters, it returns without touching
        /// filter.EntitiesReports.
        /// </summary>
        public virtual void RemoveEntitiesFilter(Filter filter)
        {
            if (!EntitiesFilters.Contains(filter)) { return; }
            EntitiesFilters.Remove(filter);
            filter.EntitiesReports.Remove(this);
        }
    }
}
