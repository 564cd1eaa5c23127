/*
 * Adds "property IN subquery" restrictions to a QueryOver query by folding each IWhereSubQuery
 * onto it in array order; with no criteria the input comes back unchanged.
 */
using NHibernate;
using Garvovex.JaldaRex.Repo.Service.PermissionFilters;
using System.Linq;

namespace Garvovex.JaldaRex.Repo.Utils
{
    public static class NHibernateExtensions
    {
        public static IQueryOver<TRoot, TSubtype> WhereInSubquery<TRoot, TSubtype>(this IQueryOver<TRoot, TSubtype> input, params IWhereSubQuery<TSubtype>[] criteria)
        {
            return criteria.Aggregate(input, AddSubqueryCriterion);
        }

        private static IQueryOver<TRoot, TSubtype> AddSubqueryCriterion<TRoot, TSubtype>(IQueryOver<TRoot, TSubtype> current, IWhereSubQuery<TSubtype> t)
        {
            // Each call adds another restriction to the same query, so all given criteria must
            // hold together.
            return current.WithSubquery.WhereProperty(t.Expression).In(t.SubQuery);
        }
    }
}
