/*
 * Links a QvId string to a report and a data connection, under a generated Guid key.
 */
using System;
using FluentNHibernate.Mapping;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class ReportCycleField
    {
        public virtual Guid Id { get; set; }

        public virtual string QvId { get; set; }

        public virtual Report Report { get; set; }
        public virtual DataConnection DataConnection { get; set; }
    }

    internal class ReportCycleFieldMap : ClassMap<ReportCycleField>
    {
        public ReportCycleFieldMap()
        {
            this.Id(x => x.Id).GeneratedBy.Guid();

            // All three columns share idx_report_qvid, so each QvId can appear only once per
            // report and data connection pair.
            this.Map(x => x.QvId).CustomSqlType("text").UniqueKey("idx_report_qvid").Not.Nullable();
            this.References(x => x.Report).UniqueKey("idx_report_qvid").Not.Nullable();
            this.References(x => x.DataConnection).UniqueKey("idx_report_qvid").Not.Nullable();
        }
    }
}
