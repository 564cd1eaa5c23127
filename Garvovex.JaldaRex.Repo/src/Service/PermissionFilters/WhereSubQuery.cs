/*
 * Holds an entity selector expression together with an NHibernate QueryOver subquery, both freely
 * settable.
 */
using System;
using System.Linq.Expressions;
using NHibernate.Criterion;

namespace Garvovex.JaldaRex.Repo.Service.PermissionFilters
{
    public class WhereSubQuery<T> : IWhereSubQuery<T>
    {
        public virtual Expression<Func<T, object>> Expression { get; set; }
        public virtual QueryOver<T> SubQuery { get; set; }
    }
}
