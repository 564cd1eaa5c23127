/*
 * Maps PublishedReport, storing the output format as text and linking a required user, an optional
 * report and an optional file, and holds raw SQL strings that create and drop two extra indexes.
 */
using FluentNHibernate.Mapping;
using Garvovex.JaldaRex.Common.Model;

namespace Garvovex.JaldaRex.Repo.Model
{
    internal class PublishedReportMap : ClassMap<PublishedReport>
    {
        /// <summary>
        /// Both indexes lead with user_id and end with created descending, serving per-user
        /// listings by report and date or by title; IndexesDropSql drops these same two.
        /// </summary>
        public static string IndexesCreateSql = "CREATE INDEX idx_published_report_by_usr_created ON published_report (user_id ASC NULLS LAST, report_id ASC NULLS LAST, created DESC NULLS FIRST); CREATE INDEX idx_published_report_by_usr_title ON published_report (user_id ASC NULLS LAST, title ASC NULLS LAST, report_id ASC NULLS LAST, created DESC NULLS FIRST);";

        public static string IndexesDropSql = "DROP INDEX idx_published_report_by_usr_created; DROP INDEX idx_published_report_by_usr_title;";


        public PublishedReportMap()
        {
            Id(x => x.Id).GeneratedBy.Guid();
            Version(x => x.Version).Not.Nullable();

            Map(x => x.Title).CustomSqlType("text").Not.Nullable();
            Map(x => x.Description).CustomSqlType("text").Not.Nullable();
            Map(x => x.OutputFormat).Not.Nullable().CustomSqlType("text").CustomType<GenericEnumMapper<ReportOutputFormatId>>();

            References(x => x.Report).Nullable();
            References(x => x.User).Not.Nullable();
            Map(x => x.TaskId).Not.Nullable();

            Map(x => x.Created).Not.Nullable().Generated.Insert().Default("current_timestamp").ReadOnly();
            Map(x => x.LastUpdate).Not.Nullable().Default("current_timestamp");

            // Status is capped at 8 characters, so longer status strings do not fit the column.
            Map(x => x.Status).Length(8).Not.Nullable();
            Map(x => x.Error).CustomSqlType("text").Nullable();
            Map(x => x.Size).Nullable();
            Map(x => x.Pages).Nullable();

            Map(x => x.Read).Not.Nullable();
            Map(x => x.Hidden).Not.Nullable();
            Map(x => x.IsSubscription).Not.Nullable().Default("false");
            Map(x => x.AdvancedSettings).CustomSqlType("text").Not.Nullable();

            // Deleting a published report also deletes its File row through this cascade.
            References(x => x.File).Nullable().Cascade.Delete();
        }
    }
}
