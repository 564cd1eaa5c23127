/*
 * Derives table and column names from entity and property names by passing them through
 * ToUnderscoreSeparated and lowercasing with the invariant culture. Root classes and joined
 * subclasses get their table name this way. Every property without a formula gets its column name
 * this way.
 */
using Garvovex.JaldaRex.Common.Utils;

namespace Garvovex.JaldaRex.Repo.Mappings
{
    using FluentNHibernate.Conventions;
    using FluentNHibernate.Conventions.AcceptanceCriteria;
    using FluentNHibernate.Conventions.Instances;
    using FluentNHibernate.Conventions.Inspections;

    public class CustomTableConvention : IClassConvention, IJoinedSubclassConvention, IPropertyConvention, IPropertyConventionAcceptance
    {
        public void Apply(IClassInstance instance)
        {
            var tableName = instance.EntityType.Name.ToUnderscoreSeparated().ToLowerInvariant();
            instance.Table(tableName);
        }

        /// <summary>
        /// A joined subclass has its own table, so it is named by the same rule as a root class
        /// table.
        /// </summary>
        public void Apply(IJoinedSubclassInstance instance)
        {
            var tableName = instance.EntityType.Name.ToUnderscoreSeparated().ToLowerInvariant();
            instance.Table(tableName);
        }

        public void Accept(IAcceptanceCriteria<IPropertyInspector> criteria)
        {
            // Formula properties are computed by SQL rather than read from a column of their own,
            // so the acceptance criterion keeps the column naming away from them.
            criteria.Expect(x => x.Formula == null);
        }

        public void Apply(IPropertyInstance instance)
        {
            var columnName = instance.Property.Name.ToUnderscoreSeparated().ToLowerInvariant();
            instance.Column(columnName);
        }
    }
}
