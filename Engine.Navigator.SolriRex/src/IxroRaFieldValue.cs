/*
 * A filter field value that also carries a display string separate from its stored text or number.
 * The constructors choose the stored value and its type. Implicit conversions expose the raw
 * number or text. The conversion methods build plain or descriptive filter values from it.
 */
using System.Diagnostics;
using Newtonsoft.Json;
using Garvovex.Printing.Filters;
using Garvovex.Reporting.Engine.Messages.Responses;

namespace Engine.Navigator.SolriRex
{
    [DebuggerDisplay("( {DisplayValue}, {Value} )")]
    public class IxroRaFieldValue : FilterFieldValue
    {
        private readonly string _displayValue;
        /// <summary>
        /// Used by JSON deserialization; `_displayValue` is not set here, so `DisplayValue` is null
        /// on objects built this way.
        /// </summary>
        [JsonConstructor]
        protected IxroRaFieldValue(string stringValue, double? doubleValue, FilterFieldValueType type) : base(stringValue, doubleValue, type)
        {
        }

        public IxroRaFieldValue(string value) : base(value, FilterFieldValueType.Text)
        {
            _displayValue = value;
        }

        public IxroRaFieldValue(double value, string displayValue) : base(value)
        {
            _displayValue = displayValue;
        }

        /// <summary>
        /// A number takes precedence: ("12 kg", 12) stores no text, number 12, type `Number`;
        /// ("abc", null) stores text "abc" as `Text`. The display string is kept in both cases.
        /// </summary>
        public IxroRaFieldValue(string displayValue, double? number) : base(number.HasValue ? null : displayValue,        
            number, 
            number.HasValue ? FilterFieldValueType.Number : FilterFieldValueType.Text )
        {
            _displayValue = displayValue;
        }


        public string DisplayValue => _displayValue;


        public static implicit operator double(IxroRaFieldValue value)
        {
            // A value with no number converts to 0.
            return value.DoubleValue ?? 0;
        }

        public static implicit operator string(IxroRaFieldValue value)
        {
            return value.StringValue;
        }


        public FilterFieldValue ToFilterFieldValue()
        {
            return new FilterFieldValue((FilterFieldValue)this);
        }

        /// <summary>
        /// With a number, the descriptive value pairs it with the display string; otherwise it is
        /// built from the stored text only.
        /// </summary>
        public DescriptiveFilterFieldValue ToDescriptiveFilterFieldValue()
        {
            return DoubleValue != null 
                ? new DescriptiveFilterFieldValue((double) this, _displayValue) 
                : new DescriptiveFilterFieldValue((string)this);
        }
    }
}
