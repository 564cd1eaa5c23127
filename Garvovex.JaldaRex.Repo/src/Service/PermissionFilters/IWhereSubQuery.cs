using System;
using System.Linq.Expressions;
using NHibernate.Criterion;

namespace Garvovex.JaldaRex.Repo.Service.PermissionFilters
{
    /// <summary>
    /// Either member may be null; a member that is not null is added to the query's WHERE filter.
    /// </summary>
    public interface IWhereSubQuery<T>
    {
        /// <summary>
        /// The projection expression to be added to the SQL query WHERE filter, if not null
        /// </summary>
        Expression<Func<T, object>> Expression { get; }

        /// <summary>
        /// The subquery to be added to the SQL query WHERE filter, if not null
        /// </summary>
        QueryOver<T> SubQuery { get; }
    }
}
