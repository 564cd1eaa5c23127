/*
 * Filter field value that also carries display text. A text value is displayed as itself, a number
 * takes its display text separately, and Json.NET uses the protected constructor that takes all
 * four parts to rebuild instances.
 */
using Newtonsoft.Json;
using Garvovex.Printing.Filters;

namespace Garvovex.Reporting.Engine.Messages.Responses
{
    public class DescriptiveFilterFieldValue : FilterFieldValue
    {
        private readonly string _displayValue;

        [JsonConstructor]
        protected DescriptiveFilterFieldValue(string stringValue, double? doubleValue, string displayValue, FilterFieldValueType type)
            : base(stringValue, doubleValue, type)
        {
            _displayValue = displayValue;
        }

        public DescriptiveFilterFieldValue(string value)
            : base(value, FilterFieldValueType.Text)
        {
            _displayValue = value;
        }

        public DescriptiveFilterFieldValue(double value, string displayValue)
            : base(value)
        {
            _displayValue = displayValue;
        }

        /// <summary>
        /// Marked so that Json.NET writes the display text.
        /// </summary>
        [JsonProperty]
        public string DisplayValue
        {
            get { return _displayValue; }
        }
    }
}
