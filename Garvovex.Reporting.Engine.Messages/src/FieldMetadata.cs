/*
 * Describes a field and its values: an id, a name, system and numeric flags, a value count, and a
 * list of values that each hold display text and an optional number.
 */
using System.Collections.Generic;

namespace Garvovex.Reporting.Engine.Messages {
    public class FieldMetadata {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool IsSystem { get; set; }
        public bool IsNumeric { get; set; }
        public int ValuesCount { get; set; }

        public List<FieldMetadataValue> Values {
            get { return _values; }
            set { _values = value; }
        }

        /// <summary>
        /// Starts as an empty list; ValuesCount is set separately and is not derived from this
        /// list.
        /// </summary>
        private List<FieldMetadataValue> _values = new List<FieldMetadataValue>();
    }

    public class FieldMetadataValue {
        public string DisplayValue { get; set; }
        public double? NumericValue { get; set; }
    }
}
