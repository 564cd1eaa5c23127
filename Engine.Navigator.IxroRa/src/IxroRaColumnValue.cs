/*
 * Holds a second text for the column next to the base field value's display text and number, and
 * the two texts may differ. ToIxroRaFieldValue returns a plain field value whose text is that
 * column text and whose number is unchanged.
 */
using Engine.Navigator.SolriRex;
using Newtonsoft.Json;
using Garvovex.Printing.Filters;

namespace Engine.Navigator.IxroRa
{
    public class IxroRaColumnValue : SolriRex.IxroRaFieldValue
    {
        private readonly string _columnDisplayValue;

        /// <summary>
        /// Values rebuilt here from JSON keep a null column display value.
        /// </summary>
        [JsonConstructor]
        protected IxroRaColumnValue(string stringValue, double? doubleValue, FilterFieldValueType type)
            : base(stringValue, doubleValue, type)
        {
        }

        /// <summary>
        /// A null columnDisplayValue falls back to value, and no number is set.
        /// </summary>
        public IxroRaColumnValue( string value, string columnDisplayValue)
            : this(value, null, columnDisplayValue ?? value)
        {
        }

        public IxroRaColumnValue(string displayValue, double? number, string columnDisplayValue) : base(displayValue, number)
        {
            _columnDisplayValue = columnDisplayValue;
        }

        public IxroRaColumnValue(double value, string displayValue, string columnDisplayValue)
            : this(displayValue, value, columnDisplayValue)
        {
        }

        public string ColumnDisplayValue
        {
            get { return _columnDisplayValue; }
        }

        public IxroRaFieldValue ToIxroRaFieldValue()
        {
            return new IxroRaFieldValue(ColumnDisplayValue, DoubleValue);
        }
    }
}
