/*
 * Maps the filter-to-import link with both references required.
 */
using FluentNHibernate.Mapping;

namespace Garvovex.JaldaRex.Repo.Model
{
    internal class FilterImportAssocMap : ClassMap<FilterImportAssoc>
    {
        public FilterImportAssocMap()
        {
            Id(x => x.Id)
                .GeneratedBy.Guid();
            // Both references share the unique key idx_filter_app_import, so a filter can be
            // linked to a given import task only once.
            References(x => x.Filter)
                .Not.Nullable()
                .UniqueKey("idx_filter_app_import");
            // Its column name ImportTaskId is the key column that
            // ImportFiltersAndRecipientsTaskMap uses for FilterImports.
            References(x => x.ImportTask)
                .Column("ImportTaskId")
                .Not.Nullable()
                .UniqueKey("idx_filter_app_import");
        }
    }
}
