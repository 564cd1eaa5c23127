/*
 * A filter field belongs to a filter and a data connection and owns a list of values. The value
 * side of the relationship owns the foreign key, so values must be attached and detached through
 * AddFilterFieldValue and RemoveFilterValue, which keep both ends in step.
 */
using FluentNHibernate.Mapping;
using System;
using System.Collections.Generic;

namespace Garvovex.JaldaRex.Repo.Model {
    public class FilterField {
        public FilterField() {
            Values = new List<FilterFieldValue>();
        }

        public virtual Filter Filter { get; set; }
        public virtual IList<FilterFieldValue> Values { get; set; }


        public virtual Guid Id { get; set; }
        public virtual string QvId { get; set; }
        public virtual string Name { get; set; }
        public virtual string Description { get; set; }
        public virtual bool OverrideValues { get; set; }
        public virtual DataConnection DataConnection { get; set; }

        public virtual void AddFilterFieldValue(FilterFieldValue filterFieldValue) {
            filterFieldValue.FilterField = this;
            Values.Add(filterFieldValue);
        }

        /// <summary>
        /// Matches by reference, not Equals, removes only the first match and does nothing when the
        /// value is not in the list.
        /// </summary>
        public virtual void RemoveFilterValue(FilterFieldValue f) {
            int index = -1;
            for (int i = 0; i < Values.Count; i++) {
                if (ReferenceEquals(Values[i], f)) { index = i; break; }
            }
            if (index < 0) return;

            // Clearing the back-reference together with removal lets the orphan cascade delete the
            // value row.
            f.FilterField = null;
            Values.RemoveAt(index);
        }
    }

    internal class FilterFieldMap : ClassMap<FilterField> {
        public FilterFieldMap() {
            Id(x => x.Id).GeneratedBy.Guid();

            // filter_id, QvId and the data connection form one unique key, so a QvId can repeat
            // across filters or connections but not within both.
            References(x => x.Filter)
                .Column("filter_id")
                .UniqueKey("idx_filter_qvid")
                .Not.Nullable();

            Map(x => x.QvId)
                .CustomSqlType("text")
                .UniqueKey("idx_filter_qvid")
                .Not.Nullable();

            Map(x => x.Name).CustomSqlType("text").Not.Nullable();
            Map(x => x.Description).CustomSqlType("text").Nullable();
            Map(x => x.OverrideValues).Not.Nullable();

            // Inverse means the values' own FilterField reference writes the foreign key, and
            // AllDeleteOrphan deletes values dropped from this list.
            HasMany(x => x.Values)
                .AsBag()
                .Inverse()
                .Cascade.AllDeleteOrphan();

            References(x => x.DataConnection)
                .UniqueKey("idx_filter_qvid")
                .Not.Nullable();
        }
    }
}
