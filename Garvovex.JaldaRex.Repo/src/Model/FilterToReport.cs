/*
 * Maps a link row that places a filter on a report at position Index; FilterToReportMap stores it
 * in filter_to_report, and both references share one unique key name, so a given filter links to a
 * given report at most once.
 */
using FluentNHibernate.Mapping;
using System;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class FilterToReport
    {
        public virtual Guid Id { get; set; }
        public virtual Report Report { get; set; }
        public virtual Filter Filter { get; set; }
        public virtual int Index { get; set; }
    }

    class FilterToReportMap : ClassMap<FilterToReport>
    {
        public FilterToReportMap()
        {
            Id(x => x.Id).GeneratedBy.Guid();
            References(x => x.Report).UniqueKey("idx_filter_to_report").LazyLoad();
            References(x => x.Filter).UniqueKey("idx_filter_to_report").LazyLoad();
            Map(x => x.Index).Not.Nullable();
            Table("filter_to_report");
        }
    }
}
