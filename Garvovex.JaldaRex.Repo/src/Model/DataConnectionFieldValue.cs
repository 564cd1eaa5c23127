/*
 * Defines a stored value of a data connection field, a required display text plus an optional
 * number, and maps it to NHibernate with each value required to reference its field.
 */
using FluentNHibernate.Mapping;
using System;

namespace Garvovex.JaldaRex.Repo.Model {
    public class DataConnectionFieldValue {
        public virtual Guid Id { get; set; }
        public virtual DataConnectionField DataConnectionField { get; set; }
        public virtual double? NumericValue { get; set; }
        public virtual string DisplayValue { get; set; }
    }

    internal class DataConnectionFieldValueMap : ClassMap<DataConnectionFieldValue> {
        public DataConnectionFieldValueMap() {
            Id(x => x.Id).GeneratedBy.Guid();

            // Indexed because values are looked up by their owning field.
            References(x => x.DataConnectionField).Not.Nullable().Index("idx_data_connection_field_value_by_field_id");
            Map(x => x.NumericValue).Nullable();
            Map(x => x.DisplayValue).CustomSqlType("text").Not.Nullable();
        }
    }
}
