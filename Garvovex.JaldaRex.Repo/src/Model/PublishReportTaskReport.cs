/*
 * Represents one report scheduled by a publish report task, with its output format, advanced
 * settings, title, attachment flag and per-report conditions, and maps it to the database. Equals
 * and GetHashCode use task, report, output format and advanced settings, the same four columns
 * that make up the mapped unique key. The same report can therefore appear in one task more than
 * once only with a different format or different settings. The embeddability and tag properties
 * pass the whole object to NpTagUtils.
 */
using System;
using System.Collections.Generic;
using FluentNHibernate.Mapping;
using Garvovex.JaldaRex.Common.Model;
using Garvovex.JaldaRex.Repo.Utils;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class PublishReportTaskReport
    {
        /// <summary>
        /// Created at declaration so AddCondition works on a new object; the setter lets the
        /// mapping replace the list.
        /// </summary>
        private IList<TaskReportToConditionEvaluation> _conditions = new List<TaskReportToConditionEvaluation>();

        public virtual Guid Id { get; set; }
        public virtual PublishReportTask PublishReportTask { get; set; }
        public virtual Report Report { get; set; }
        public virtual bool Enabled { get; set; }
        public virtual ReportOutputFormatId OutputFormat { get; set; }
        public virtual string AdvancedSettings { get; set; }
        public virtual IList<TaskReportToConditionEvaluation> Conditions
        {
            get { return _conditions; }
            set { _conditions = value; }
        }
        public virtual string Title { get; set; }
        public virtual bool IsEmailAttachment { get; set; }

        /// <summary>
        /// Sets the condition's back reference, which the inverse Conditions mapping relies on; the
        /// foreign key is the report_id column.
        /// </summary>
        public virtual void AddCondition(TaskReportToConditionEvaluation condition)
        {
            condition.Report = this;
            _conditions.Add(condition);
        }

        /// <summary>
        /// Id, Enabled, Title, IsEmailAttachment and conditions are not compared, so changing any
        /// of them leaves two objects equal.
        /// </summary>
        protected bool Equals(PublishReportTaskReport other)
        {
            return Equals(PublishReportTask, other.PublishReportTask) && Equals(Report, other.Report) && Equals(OutputFormat, other.OutputFormat) && Equals(AdvancedSettings, other.AdvancedSettings);
        }
        
        public virtual bool IsEmbeddable
        {
            get { return NpTagUtils.IsEmbeddable(this); }
        }

        public virtual string AsReportTag
        {
            get { return NpTagUtils.AsReportTag(this); }
        }

        public virtual string AsReportNameTag
        {
            get { return NpTagUtils.AsReportNameTag(this); }
        }
        
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((PublishReportTaskReport) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (PublishReportTask != null ? PublishReportTask.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (Report != null ? Report.GetHashCode() : 0);
                // OutputFormat is mapped as an enum, a value type, so it is hashed without a null
                // check.
                hashCode = (hashCode*397) ^ (OutputFormat.GetHashCode());
                hashCode = (hashCode*397) ^ (AdvancedSettings != null ? AdvancedSettings.GetHashCode() : 0);
                return hashCode;
            }
        }
    }

    internal class PublishReportTaskReportMap : ClassMap<PublishReportTaskReport>
    {
        public PublishReportTaskReportMap()
        {
            Id(x => x.Id).GeneratedBy.Guid();
            References(x => x.PublishReportTask).UniqueKey("idx_publish_report_task_report").LazyLoad();
            References(x => x.Report).UniqueKey("idx_publish_report_task_report").LazyLoad();
            // Stored as text through GenericEnumMapper rather than as a number, and included in
            // the unique key.
            Map(x => x.OutputFormat).UniqueKey("idx_publish_report_task_report").Not.Nullable().CustomSqlType("text").CustomType<GenericEnumMapper<ReportOutputFormatId>>();
            // The column is not nullable and is part of the unique key, so AdvancedSettings must
            // be set before saving.
            Map(x => x.AdvancedSettings).UniqueKey("idx_publish_report_task_report").Not.Nullable();
            Map(x => x.Enabled).Not.Nullable();
            Map(x => x.IsEmailAttachment).Not.Nullable();
            Map(x => x.Title).CustomSqlType("text").Not.Nullable();
            // The key column is given explicitly as report_id to match the Report back reference
            // that AddCondition sets.
            HasMany(x => x.Conditions).KeyColumn("report_id").Inverse().Cascade.AllDeleteOrphan();
        }
    }
}
