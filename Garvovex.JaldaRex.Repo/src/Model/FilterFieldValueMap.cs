/*
 * Maps FilterFieldValue to its own table with an NHibernate-generated GUID key and a required
 * FilterField reference. Value and DisplayValue are optional text columns, and the two flags are
 * required.
 */
using FluentNHibernate.Mapping;

namespace Garvovex.JaldaRex.Repo.Model
{
    internal class FilterFieldValueMap : ClassMap<FilterFieldValue>
    {
        public FilterFieldValueMap()
        {
            Id(x => x.Id).GeneratedBy.Guid();
            References(x => x.FilterField).Not.Nullable();
            Map(x => x.Value).CustomSqlType("text").Nullable();
            Map(x => x.DisplayValue).CustomSqlType("text").Nullable();
            Map(x => x.Evaluate).Not.Nullable();
            Map(x => x.IsNumeric).Not.Nullable();
        }
    }
}
