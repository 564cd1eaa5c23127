/*
 * Maps Filter with FluentNHibernate: versioned, tied to one app, and cascading saves and deletes
 * to its fields and to its report, task and recipient links.
 */
using FluentNHibernate.Mapping;

namespace Garvovex.JaldaRex.Repo.Model
{
    internal class FilterMap : ClassMap<Filter>
    {
        public FilterMap()
        {
            Id(x => x.Id).GeneratedBy.Guid();

            Version(x => x.Version).Not.Nullable();

            Map(x => x.Created).Not.Nullable().Default("current_timestamp").Generated.Insert().ReadOnly();
            Map(x => x.LastUpdate).Not.Nullable().Default("current_timestamp");

            References(x => x.App).Not.Nullable();

            Map(x => x.Name).CustomSqlType("text").Not.Nullable();
            Map(x => x.Description).CustomSqlType("text").Nullable();
            Map(x => x.Enabled).Not.Nullable();
            Map(x => x.QvIdentifier).CustomSqlType("text").Nullable();

            // Inverse with Cascade.All: the filter_id key comes from FilterField.Filter, which
            // AddFilterField sets.
            HasMany(x => x.Fields).KeyColumn("filter_id").AsBag().Inverse().Cascade.All();            
            // Removing a link from this collection deletes its row.
            HasMany(x => x.Reports).Cascade.AllDeleteOrphan();
            HasMany(x => x.PublishReportTasks).Cascade.AllDeleteOrphan();
            HasMany(x => x.Recipients).Cascade.AllDeleteOrphan();
            // Links reports through the filter_to_entities_report join table, without cascade.
            HasManyToMany(x => x.EntitiesReports).AsBag().Table("filter_to_entities_report");
            HasMany(x => x.Imports).AsBag().Inverse().Cascade.Delete();
        }
    }
}
