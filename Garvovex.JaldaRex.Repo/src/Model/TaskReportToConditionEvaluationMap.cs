using FluentNHibernate.Mapping;

namespace Garvovex.JaldaRex.Repo.Model {
    /// <summary>
    /// Maps a link between a report and a condition with the result the condition is expected to
    /// give; each report and condition pair may appear once, and the condition loads lazily.
    /// </summary>
    internal class TaskReportToConditionEvaluationMap : ClassMap<TaskReportToConditionEvaluation> {
        public TaskReportToConditionEvaluationMap() {
            Id(x => x.Id).GeneratedBy.Guid();

            References(x => x.Report)
                .Column("report_id")
                .UniqueKey("idx_conditionevaluation_to_publish_report")
                .Not.Nullable();
            References(x => x.Condition)
                .UniqueKey("idx_conditionevaluation_to_publish_report")
                .Not.Nullable().LazyLoad();

            Map(x => x.ExpectedResult).Not.Nullable();
        }
    }
}
