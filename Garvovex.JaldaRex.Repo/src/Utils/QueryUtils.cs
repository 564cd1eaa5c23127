/*
 * Builds paged NHibernate queries from a caller's QueryOver. Every public paging method ends in
 * the three-type GetDataList. That method adds an optional subquery restriction, orderings from
 * dotted property paths and restrictions from QueryFilter entries, then runs the page and a row
 * count as two futures. Nested filter paths and sort paths add joins to the query's criteria, so
 * the passed query is changed in place. The _distinct field is state shared with
 * GetOnDemandDataList, which sets it around its call. ConvertToGuid is a separate helper that
 * turns parse failures into a ServiceException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Castle.Core.Internal;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.SqlCommand;
using NHibernate.Transform;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service.PermissionFilters;

namespace Garvovex.JaldaRex.Repo.Utils
{
    public class QueryUtils
    {
        /// <summary>
        /// When true, GetDataList applies DistinctRootEntity so that rows multiplied by joins
        /// collapse to one per root entity; being instance state, it affects every GetDataList call
        /// on this object while it is set.
        /// </summary>
        private bool _distinct;

        // ReSharper disable once UnusedMethodReturnValue.Global
        public DataPage<TR> GetDataPage<TR, TW>(
            IQueryOver<TR,TW> q, 
            int page = 0, 
            int pageSize = 50, 
            IList<KeyValuePair<string, bool>> sorting = null,
            QueryFilter[] filters = null,
            IWhereSubQuery<TW> subQuery = null)
        {
            // The result type is the query root type, so this delegates with T equal to TR.
            return GetDataPage<TR, TR, TW>(q, page, pageSize, sorting, filters, subQuery);
        }

        // ReSharper disable once UnusedMethodReturnValue.Global
        public DataPage<TR> GetDataPage<TR, T, TW>(
            IQueryOver<T, TW> q,
            int page = 0,
            int pageSize = 50,
            IList<KeyValuePair<string, bool>> sorting = null,
            QueryFilter[] filters = null,
            IWhereSubQuery<TW> subQuery = null)
        {
            // Converts a zero-based page to an offset, e.g. page 2 with pageSize 50 skips 100 rows
            // and takes 50.
            var offset = page * pageSize;
            var limit = pageSize;

            return GetDataList<TR, T, TW>(q, offset, limit, sorting, filters, subQuery);
        }

        // ReSharper disable once UnusedMethodReturnValue.Global
        public DataPage<TR> GetOnDemandDataList<TR, TW>(
             IQueryOver<TR, TW> q,
             int offset = 0,
             int limit = 50,
             IList<KeyValuePair<string, bool>> sorting = null,
             QueryFilter[] filters = null,
             IWhereSubQuery<TW> subQuery = null)
        {
            // Switched on only for this call and back off afterwards, so the other methods on the
            // same instance query without the distinct transform.
            _distinct = true;
            var result = GetDataList<TR, TR, TW>(q, offset, limit, sorting, filters, subQuery);
            _distinct = false;
            return result;
        }

        // ReSharper disable once UnusedMethodReturnValue.Global
        public DataPage<TR> GetDataList<TR, TW>(
            IQueryOver<TR, TW> q,
            int offset = 0,
            int limit = 50,
            IList<KeyValuePair<string, bool>> sorting = null,
            QueryFilter[] filters = null,
            IWhereSubQuery<TW> subQuery = null)
        {
            return GetDataList<TR, TR, TW>(q, offset, limit, sorting, filters, subQuery);
        }

        /// <summary>
        /// TR is the result type read from the futures and T the root entity type, which
        /// QueryFilter.CastValue receives to interpret filter values.
        /// </summary>
        public DataPage<TR> GetDataList<TR, T, TW>(
            IQueryOver<T, TW> q,
            int offset = 0,
            int limit = 50,
            IList<KeyValuePair<string, bool>> sorting = null,
            QueryFilter[] filters = null,
            IWhereSubQuery<TW> subQuery = null)
        {
            // The subquery, sorting and filters are all added to q itself, so the caller's query
            // object carries them afterwards.
            if (subQuery != null)
            {
                q.WhereInSubquery(subQuery);
            }

            if (sorting != null)
            {
                foreach (var kv in sorting)
                {
                    // Sort keys are capitalized at the start and after each dot, e.g.
                    // "customer.name" becomes "Customer.Name", before being resolved as a property
                    // path.
                    var firstLetterToUpper = ConvertCharToUpperAfterDot(kv.Key.ToCharArray());
                    AddSortingCritera(q.UnderlyingCriteria, firstLetterToUpper, kv.Value);
                }
            }
         
            if (filters != null && filters.Any())
            {
                var rootType = typeof(T);
                // Shared by all nested filters of this call so that a join path used by several
                // filters is aliased once.
                var aliases = new List<string>();

                // Like filters with an empty value are skipped. A nested Like goes through alias
                // creation; otherwise a comma-separated Field such as "Name,Code" becomes an OR of
                // case-insensitive contains matches, one per field.
                foreach (var f in filters.Where(f => f.Op == QueryFilterOperation.Like && !string.IsNullOrEmpty(f.Value)))
                {
                    if (f.NestedProperties != null && f.NestedProperties.Length > 0)
                    {
                        AddCriteriaForNestedProperty(q.RootCriteria, f.NestedProperties, f.CastValue(rootType),
                            QueryFilterOperation.Like, aliases);
                        continue;
                    }

                    var fields = f.Field.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    var disjunction = Restrictions.Disjunction();
                    foreach (var field in fields)
                    {
                        disjunction.Add(Restrictions.InsensitiveLike(field, f.Value, MatchMode.Anywhere));
                    }
                    q.Where(disjunction);
                }

                //NOTE: Equals
                foreach (var f in filters.Where(f => f.Op == QueryFilterOperation.Equals && !string.IsNullOrEmpty(f.Value)))
                {
                    if (f.NestedProperties == null || f.NestedProperties.Length == 0)
                    {
                        q.Where(Restrictions.Eq(f.Field, f.CastValue(rootType)));
                    }
                }

                // Nested Equals filters are applied in a second pass after the flat ones, reusing
                // aliases already created by nested Like filters.
                foreach (var f in filters.Where(f => f.Op == QueryFilterOperation.Equals && !string.IsNullOrEmpty(f.Value)))
                {
                    if (f.NestedProperties != null && f.NestedProperties.Length > 0)
                    {
                        AddCriteriaForNestedProperty(q.RootCriteria, f.NestedProperties, f.CastValue(rootType),
                            QueryFilterOperation.Equals, aliases);
                    }
                }

                // IsNull filters are not skipped on empty values; a cast value of true gives IS
                // NULL, anything else IS NOT NULL.
                foreach (var f in filters.Where(f => f.Op == QueryFilterOperation.IsNull))
                {
					q.Where(f.CastValue(rootType).Equals(true) ? Restrictions.IsNull(f.Field) : Restrictions.IsNotNull(f.Field));
                }

                foreach (var f in filters.Where(f => f.Op == QueryFilterOperation.LessThanEquals && !string.IsNullOrEmpty(f.Value)))
                {
                    q.Where(Restrictions.Le(f.Field, f.CastValue(rootType)));
                }

                foreach (var f in filters.Where(f => f.Op == QueryFilterOperation.GreaterThanEquals && !string.IsNullOrEmpty(f.Value)))
                {
                    q.Where(Restrictions.Ge(f.Field, f.CastValue(rootType)));
                }

                // HasChildren targets a collection property: true requires a non-empty collection,
                // anything else an empty one.
                foreach (var f in filters.Where(f => f.Op == QueryFilterOperation.HasChildren))
                {
					q.Where(f.CastValue(rootType).Equals(true) ? Restrictions.IsNotEmpty(f.Field) : Restrictions.IsEmpty(f.Field));
                } 
            }

            if (_distinct)
            {
                q.TransformUsing(Transformers.DistinctRootEntity);
            }

            // Both queries are futures, so NHibernate can send them together when the first is
            // enumerated; the count query drops Skip/Take, and Total becomes 0 if it returns no
            // row.
            var r = q.Skip(offset).Take(limit).Future<TR>();
            var cq = q.ToRowCountQuery().Future<int>();

            return new DataPage<TR>
            {
                Result = r.ToList(),
                Total = cq.FirstOrDefault()
            };
        }

        /// <summary>
        /// Treats every segment but the last as an association. Each gets an alias on the root
        /// criteria, and the restriction goes on the last segment through the last alias. E.g.
        /// ["Owner","Address","City"] aliases Owner as Owner and Owner.Address as Address, then
        /// restricts Address.City. A single-segment array adds no alias and restricts that property
        /// directly.
        /// </summary>
        private void AddCriteriaForNestedProperty(ICriteria c, string[] nestedProperties, object castValue, QueryFilterOperation operation, List<string> aliases = null)
        {
            var alias = "";
            int j;
            for (j = 0; j < nestedProperties.Count() - 1; j++)
            {
                var propertyAlias = (alias.Equals("") ? "" : alias + ".") + nestedProperties[j];
                if (aliases == null)
                {
                    aliases = new List<string>();
                }
                if (!aliases.Contains(propertyAlias))
                {
                    c.CreateAlias(propertyAlias, nestedProperties[j]);
                    aliases.Add((alias.Equals("") ? "" : alias + ".") + nestedProperties[j]);
                }
                alias = nestedProperties[j];
            }
            var field = (alias.Equals("") ? "" : alias + ".") + nestedProperties[nestedProperties.Length - 1];

            switch (operation)
            {
                case QueryFilterOperation.Equals:
                    c.Add(Restrictions.Eq(field, castValue));
                    break;
                case QueryFilterOperation.GreaterThan:
                    c.Add(Restrictions.Gt(field, castValue));
                    break;
                case QueryFilterOperation.LessThan:
                    c.Add(Restrictions.Lt(field, castValue));
                    break;
                case QueryFilterOperation.GreaterThanEquals:
                    c.Add(Restrictions.Ge(field, castValue));
                    break;
                case QueryFilterOperation.LessThanEquals:
                    c.Add(Restrictions.Le(field, castValue));
                    break;
                case QueryFilterOperation.Like:
                    c.Add(Restrictions.InsensitiveLike(field, "%" + castValue + "%", MatchMode.Anywhere));
                    break;
                case QueryFilterOperation.HasChildren:
                    c.Add(castValue.Equals(true) ? Restrictions.IsNotEmpty(field) : Restrictions.IsEmpty(field));
                    break;
                case QueryFilterOperation.IsNull:
                    c.Add(castValue.Equals(true) ? Restrictions.IsNull(field) : Restrictions.IsNotNull(field)); 
                    break;
                case QueryFilterOperation.Custom:
                    break;
                default:
                    // Custom adds nothing here; a value outside the listed operations throws.
                    throw new ArgumentOutOfRangeException(nameof(operation), operation, null);
            }
        }

        /// <summary>
        /// Changes the passed array in place and returns a new string built from it; null or empty
        /// input gives an empty string.
        /// </summary>
        public string ConvertCharToUpperAfterDot(char[] criterion)
        {
            if (criterion == null || criterion.Length == 0)
                return string.Empty;

            // Ensure first letter is always upper case
            criterion[0] = char.ToUpperInvariant(criterion[0]);

            if (criterion.Length < 2)
                return new string(criterion);

            for (int i = 1; i < criterion.Length; i++)
            {
                // Convert current char to upper if the dot is in the previous position.
                if (criterion[i - 1] == '.')
                {
                    criterion[i] = char.ToUpperInvariant(criterion[i]);
                }
            }
            return new string(criterion);
        }

        //supports ordering by a path
        private void AddSortingCritera(ICriteria c, string path, bool asc, string tableAlias = null)
        {
            // Recurses one dotted segment at a time. For "Customer.Address.City" it left-joins
            // Customer as Customer_alias, then Address as Address_alias under that criteria, and
            // orders by Address_alias.City. A leading dot (index 0) is not treated as a separator.
            var firstDotIndex = path.IndexOf('.');
            if (firstDotIndex > 0)
            {
                var subPropertyName = path.Substring(0, firstDotIndex);
                tableAlias = subPropertyName + "_alias";

                // Reuses a criteria already registered under this alias, so several sort keys
                // through one association join it only once.
                var jc = c.GetCriteriaByAlias(tableAlias) ?? c.CreateCriteria(subPropertyName, tableAlias, JoinType.LeftOuterJoin);
                AddSortingCritera(jc, path.Substring(firstDotIndex + 1), asc, tableAlias);
                return;
            }

            var p = string.IsNullOrEmpty(tableAlias) ? path : string.Join(".", tableAlias, path);
            var order = asc ? Order.Asc(p) : Order.Desc(p);
            c.AddOrder(order);
        }

        //throws specified exception if parse failed
        public Guid ConvertToGuid(string id, string errorMsg = null)
        {
            Guid guid;
            // Null or malformed input throws a ServiceException coded MalformedParameters, with
            // errorMsg as the message when given.
            if (!Guid.TryParse(id, out guid))
            {
                throw new ServiceException(errorMsg ?? "Given Id is not a valid GUID", ServiceExceptionCode.MalformedParameters);
            }

            return guid;
        }
    }
}
