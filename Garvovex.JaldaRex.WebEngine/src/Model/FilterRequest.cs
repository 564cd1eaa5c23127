/*
 * Describes a filtered query request: optional ids, a page and count, an order field, and a list
 * of QueryFilter conditions, each with a field, operation, value, date value and field type.
 */
using Garvovex.JaldaRex.Repo.Model;
using System;
using System.Collections.Generic;

namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class FilterRequest
    {
        public FilterRequest()
        {
            Filters = new List<QueryFilter>();
        }

        public Guid[] Ids { get; set; }
        public int Page { get; set; }
        public int Count { get; set; }
        public string OrderBy { get; set; }
        public List<QueryFilter> Filters { get; set; }
    }

    public class QueryFilter
    {
        public string Field { get; set; }
        public QueryFilterOperation Op { get; set; }
        public string Value { get; set; }
        public NodaTime.LocalDateTime DateTimeValue { get; set; }
        public QueryFilterFieldType Type { get; set; }
        public string[] NestedProperties { get; set; }

        /// <summary>
        /// Returns null when no nested property names are given. Otherwise it stores
        /// value.ToString(), so a null value throws, and copies the names into a new array. For
        /// example, (5, op, type, "Owner", "Name") gives Value "5" and NestedProperties ["Owner",
        /// "Name"]. Field and DateTimeValue keep their defaults.
        /// </summary>
        public static QueryFilter CreateQueryFilterForNestedProperties(object value, QueryFilterOperation operation, QueryFilterFieldType filterType, params string[] nestedProperties)
        {
            if (nestedProperties == null || nestedProperties.Length == 0)
                return null;

            var result = new QueryFilter
            {
                Value = value.ToString(),
                Op = operation,
                Type = filterType,
                NestedProperties = new string[nestedProperties.Length]
            };

            for (int i = 0; i < nestedProperties.Length; ++i)
            {
                result.NestedProperties[i] = nestedProperties[i];
            }

            return result;
        }
    }
}
