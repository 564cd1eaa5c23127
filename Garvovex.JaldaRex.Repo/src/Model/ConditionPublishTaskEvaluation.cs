/*
 * Link entities pairing a condition with a publish task or a task report and recording the boolean
 * result expected from that condition.
 */
using FluentNHibernate.Mapping;
using System;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class TaskToConditionEvaluation
    {
        public virtual Guid Id { get; set; }
        public virtual PublishReportTask PublishReportTask { get; set; }
        public virtual Condition Condition { get; set; }
        public virtual bool ExpectedResult { get; set; }

    }

    public class TaskReportToConditionEvaluation
    {
        public virtual Guid Id { get; set; }
        public virtual PublishReportTaskReport Report { get; set; }
        public virtual Condition Condition { get; set; }
        public virtual bool ExpectedResult { get; set; }
    }

    internal class TaskToConditionEvaluationMap : ClassMap<TaskToConditionEvaluation>
    {
        public TaskToConditionEvaluationMap()
        {
            Id(x => x.Id).GeneratedBy.Guid();
            // Both references share the unique key name, so a task and condition pair has at most
            // one expected result. Both load lazily.
            References(x => x.PublishReportTask).UniqueKey("idx_conditionevaluation_to_publish_task").LazyLoad();
            References(x => x.Condition).UniqueKey("idx_conditionevaluation_to_publish_task").LazyLoad();
            Map(x => x.ExpectedResult).Not.Nullable();
        }
    }
}
