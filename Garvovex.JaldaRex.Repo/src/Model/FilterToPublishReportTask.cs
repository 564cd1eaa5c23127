/*
 * Maps a task-to-filter link to its own table, with a generated Guid id, lazy references to both
 * sides and a required Index that PublishReportTaskMap sorts the task's filters by.
 */
using System;
using FluentNHibernate.Mapping;
using Garvovex.JaldaRex.Common.Model;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class FilterToPublishReportTask
    {
        public virtual Guid Id { get; set; }
        public virtual PublishReportTask PublishReportTask { get; set; }
        public virtual Filter Filter { get; set; }
        public virtual int Index { get; set; }
    }

    internal class FilterToPublishReportTaskMap : ClassMap<FilterToPublishReportTask>
    {
        public FilterToPublishReportTaskMap()
        {
            Id(x => x.Id).GeneratedBy.Guid();

            // Both references share one unique key name, so together they form a composite
            // constraint: a filter can be linked to a given task only once.
            References(x => x.PublishReportTask).UniqueKey("idx_filter_to_publish_report_task").LazyLoad();
            References(x => x.Filter).UniqueKey("idx_filter_to_publish_report_task").LazyLoad();
            Map(x => x.Index).Not.Nullable();

            Table("filter_to_publish_report_task");
        }
    }
}
