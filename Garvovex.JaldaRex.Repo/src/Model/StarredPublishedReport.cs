/*
 * Records that a user starred a published report, together with the task, output format and
 * advanced settings it was starred with, under a generated Guid key.
 */
using System;
using FluentNHibernate.Mapping;
using Garvovex.JaldaRex.Common.Model;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class StarredPublishedReport
    {
        public virtual Guid Id { get; set; }

        public virtual Report Report { get; set; }

        public virtual User User { get; set; }

        public virtual Guid TaskId { get; set; }

        public virtual ReportOutputFormatId OutputFormat { get; set; }

        public virtual string AdvancedSettings { get; set; }
    }

    internal class StarredPublishedReportMap : ClassMap<StarredPublishedReport>
    {
        public StarredPublishedReportMap()
        {
            this.Id(x => x.Id).GeneratedBy.Guid();

            // All five columns share idx_starred_published_report. The same user can star one
            // report more than once only when the task, format or settings differ.
            this.References(x => x.Report).Not.Nullable().UniqueKey("idx_starred_published_report");
            this.References(x => x.User).Not.Nullable().UniqueKey("idx_starred_published_report");
            this.Map(x => x.TaskId).Not.Nullable().UniqueKey("idx_starred_published_report");
            // The enum is kept in a text column through GenericEnumMapper.
            this.Map(x => x.OutputFormat).Not.Nullable().UniqueKey("idx_starred_published_report").CustomSqlType("text").CustomType<GenericEnumMapper<Garvovex.JaldaRex.Common.Model.ReportOutputFormatId>>();
            this.Map(x => x.AdvancedSettings).Not.Nullable().UniqueKey("idx_starred_published_report").CustomSqlType("text");
        }
    }
}
