/*
 * A field is identified by Name and QvDataConnectionId and carries OverrideValues and a value
 * array fixed at construction. AddValues keeps the name, connection and flag and appends values.
 * Equality, hashing and text read all four parts, with values compared in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Garvovex.Printing.Filters
{
    /// <summary>
    /// The values to select in one field of one connection. With OverrideValues the values replace
    /// the field's current selection; without, they are added to it. Immutable: AddValues returns a
    /// new field.
    /// </summary>
    public partial class FilterField : IEquatable<FilterField>
    {
        private readonly FilterFieldValue[] _values;

        [JsonConstructor]
        public FilterField(string name, Guid qvDataConnectionId, bool overrideValues = false, IEnumerable<FilterFieldValue> values = null)
        {
            // Name is required, and an empty name fails the same way as null. The connection id is
            // taken as given.
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));

            Name = name;
            QvDataConnectionId = qvDataConnectionId;
            OverrideValues = overrideValues;
            // Null values are dropped. A field left with no values makes any Filter holding it
            // void.
            _values = (values ?? Enumerable.Empty<FilterFieldValue>()).Where(v => v != null).ToArray();
        }

        public string Name { get; }

        public Guid QvDataConnectionId { get; }

        public bool OverrideValues { get; }

        public IReadOnlyList<FilterFieldValue> Values
        {
            get { return _values; }
        }

        [JsonIgnore]
        public bool HasEvaluateValues
        {
            get { return _values.Any(v => v.IsEvaluateType); }
        }

        public FilterField AddValues(params FilterFieldValue[] values)
        {
            return AddValues((IEnumerable<FilterFieldValue>)values);
        }

        public FilterField AddValues(IEnumerable<FilterFieldValue> values)
        {
            // This goes back through the constructor, so added nulls are dropped here too.
            // Existing values come first, e.g. {a} plus {b} gives {a, b}.
            return new FilterField(Name, QvDataConnectionId, OverrideValues, _values.Concat(values ?? Enumerable.Empty<FilterFieldValue>()));
        }

        public bool Equals(FilterField other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Name compares ordinally and case-sensitively, and the values must match in the same
            // order.
            return string.Equals(Name, other.Name) && QvDataConnectionId == other.QvDataConnectionId
                   && OverrideValues == other.OverrideValues && _values.SequenceEqual(other._values);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as FilterField);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Name cannot be null here, because the constructor rejects null and empty names.
                var hashCode = Name.GetHashCode();
                hashCode = (hashCode * 397) ^ QvDataConnectionId.GetHashCode();
                hashCode = (hashCode * 397) ^ OverrideValues.GetHashCode();
                foreach (var value in _values) hashCode = (hashCode * 397) ^ value.GetHashCode();
                return hashCode;
            }
        }

        public override string ToString()
        {
            // E.g. field Year with values 2020 and 'x' prints Year += {2020, 'x'}, and with
            // OverrideValues it prints Year = {2020, 'x'}.
            return string.Format("{0} {1} {{{2}}}", Name, OverrideValues ? "=" : "+=", string.Join(", ", _values.Select(v => v.ToString())));
        }
    }
}
