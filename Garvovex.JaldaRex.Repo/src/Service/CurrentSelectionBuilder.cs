/*
 * Collects filters through chained Add calls and renders their fields as a plain-text summary
 * grouped by data connection name. Null filters and null collections are skipped, so callers can
 * chain optional inputs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NHibernate.Util;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class CurrentSelectionBuilder
    {
        private readonly List<Filter> _filters = new List<Filter>();

        public CurrentSelectionBuilder Add(Filter filter)
        {
            if (filter == null)
            {
                return this;
            }

            _filters.Add(filter);
            return this;
        }

        public CurrentSelectionBuilder Add(IEnumerable<Filter> filters)
        {
            if (filters == null)
            {
                return this;
            }

            filters.ForEach(f => Add(f));

            return this;
        }


        /// <summary>
        /// Fields from all filters are grouped by connection name in first-seen order. Each group
        /// prints a header line, then one line per field; for example, connection Sales with field
        /// Year holding 2020 and 2021 yields "Sales:\nYear=2020,2021\n". A field present in two
        /// filters prints twice.
        /// </summary>
        public string CurrentSelectionString()
        {
            var connections = _filters.SelectMany(f => f.Fields).GroupBy(
                f => f.DataConnection.Name,
                f => f,
                (cn, fields) => new { ConnectionName = cn, Fields = fields }
            );

            var result = new StringBuilder();

            foreach (var f in connections)
            {
                result.Append(f.ConnectionName).Append(":\n");
                foreach (var field in f.Fields)
                {
                    result.Append(field.Name).Append('=');
                    result.Append(string.Join(",", field.Values.Select(v => v.Value)));
                    result.Append('\n');
                }
            }

            return result.ToString();
        }
    }
}
