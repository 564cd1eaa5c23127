/*
 * A filter keeps an array of fields that is fixed at construction. AddFields builds a new filter
 * from the old fields plus the new ones. Equality, hashing and text all walk the fields in order,
 * so two filters holding the same fields in a different order are unequal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Garvovex.Printing.Filters
{
    /// <summary>
    /// One step of a filter sequence: fields whose selections are applied together. A filter with a
    /// field that has no values to select selects nothing and is void. Immutable: AddFields returns a new filter.
    /// </summary>
    public partial class Filter : IEquatable<Filter>
    {
        private readonly FilterField[] _fields;

        public Filter()
            : this(null)
        {
        }

        [JsonConstructor]
        public Filter(IEnumerable<FilterField> fields)
        {
            // A null list and null entries are dropped, so _fields never holds null and the
            // lambdas below need no null checks.
            _fields = (fields ?? Enumerable.Empty<FilterField>()).Where(f => f != null).ToArray();
        }

        public IReadOnlyList<FilterField> Fields
        {
            get { return _fields; }
        }

        [JsonIgnore]
        public bool IsVoid
        {
            // A filter with no fields is not void, because Any is false on an empty array.
            get { return _fields.Any(f => f.Values.Count == 0); }
        }

        public Filter AddFields(params FilterField[] fields)
        {
            return AddFields((IEnumerable<FilterField>)fields);
        }

        public Filter AddFields(IEnumerable<FilterField> fields)
        {
            // This goes back through the constructor, so nulls among the added fields are dropped
            // too. Existing fields come first.
            return new Filter(_fields.Concat(fields ?? Enumerable.Empty<FilterField>()));
        }

        public bool Equals(Filter other)
        {
            if (ReferenceEquals(null, other)) return false;
            return ReferenceEquals(this, other) || _fields.SequenceEqual(other._fields);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Filter);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The hash is order-dependent and seeded with 17, matching Equals, which compares
                // fields by position.
                return _fields.Aggregate(17, (hashCode, field) => (hashCode * 397) ^ field.GetHashCode());
            }
        }

        public override string ToString()
        {
            return "[" + string.Join("; ", _fields.Select(f => f.ToString())) + "]";
        }
    }
}
