/*
 * A value holds either a double (for Number) or a string (for every other type), never both. Every
 * public constructor routes through the protected one, which checks the pair and clears the unused
 * half. The text constructor parses numbers with the invariant culture, so "1.5" becomes 1.5.
 * Equals and GetHashCode combine type, string and double. ToString writes numbers in round-trip
 * form, formulas with a leading '=' and other kinds in single quotes.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace Garvovex.Printing.Filters
{
    /// <summary>
    /// One value of a filter field: a number, or a text, formula or set expression. Values compare
    /// by type and content.
    /// </summary>
    public partial class FilterFieldValue : IEquatable<FilterFieldValue>
    {
        [JsonConstructor]
        protected FilterFieldValue(string stringValue, double? doubleValue, FilterFieldValueType type)
        {
            // The checks run before the clearing below: a Number needs a double, and any other
            // kind needs a string, even an empty one. The unused half is then nulled, e.g. ("x",
            // 3.0, Text) keeps only "x".
            if (type == FilterFieldValueType.Number && !doubleValue.HasValue)
                throw new ArgumentException("A number value needs a double value", nameof(doubleValue));
            if (type != FilterFieldValueType.Number && stringValue == null)
                throw new ArgumentNullException(nameof(stringValue));

            StringValue = type == FilterFieldValueType.Number ? null : stringValue;
            DoubleValue = type == FilterFieldValueType.Number ? doubleValue : null;
            Type = type;
        }

        /// <summary>
        /// For Number the text is parsed, and text that is not a number throws from double.Parse.
        /// ParseNumber never returns null, so the double check in the protected constructor cannot
        /// fail on this path.
        /// </summary>
        public FilterFieldValue(string value, FilterFieldValueType type)
            : this(value, type == FilterFieldValueType.Number ? ParseNumber(value) : (double?)null, type)
        {
        }

        public FilterFieldValue(double value)
            : this(null, value, FilterFieldValueType.Number)
        {
        }

        /// <summary>
        /// The copy goes through the checked constructor. A null other throws
        /// NullReferenceException when its members are read.
        /// </summary>
        public FilterFieldValue(FilterFieldValue other)
            : this(other.StringValue, other.DoubleValue, other.Type)
        {
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string StringValue { get; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double? DoubleValue { get; }

        [JsonProperty]
        public FilterFieldValueType Type { get; }

        /// <summary>
        /// The double of a number, the text of any other kind.
        /// </summary>
        [JsonIgnore]
        public object Value
        {
            // DoubleValue.Value cannot throw here, because the constructor guarantees a double for
            // Number.
            get { return Type == FilterFieldValueType.Number ? (object)DoubleValue.Value : StringValue; }
        }

        /// <summary>
        /// True for a formula, whose values are known only once the engine evaluates it.
        /// </summary>
        [JsonIgnore]
        public bool IsEvaluateType
        {
            // Only Formula counts here. SetValue falls among the non-evaluate values, which are
            // selected as written.
            get { return Type == FilterFieldValueType.Formula; }
        }

        private static double? ParseNumber(string value)
        {
            // Float allows blanks, a sign, a decimal point and an exponent but no group
            // separators, e.g. "1e3" gives 1000 and "1,000" throws.
            return double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        public bool Equals(FilterFieldValue other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // The unused half is always null, so comparing both halves along with the type is
            // exact. Nullable.Equals treats NaN as equal to NaN.
            return Type == other.Type && string.Equals(StringValue, other.StringValue) && Nullable.Equals(DoubleValue, other.DoubleValue);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as FilterFieldValue);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (int)Type;
                hashCode = (hashCode * 397) ^ (StringValue != null ? StringValue.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ DoubleValue.GetHashCode();
                return hashCode;
            }
        }

        public override string ToString()
        {
            switch (Type)
            {
                case FilterFieldValueType.Number:
                    // "R" keeps enough digits to read back the same double, e.g. 0.1 prints as
                    // 0.1.
                    return DoubleValue.Value.ToString("R", CultureInfo.InvariantCulture);
                case FilterFieldValueType.Formula:
                    return "=" + StringValue;
                default:
                    return "'" + StringValue + "'";
            }
        }
    }
}
