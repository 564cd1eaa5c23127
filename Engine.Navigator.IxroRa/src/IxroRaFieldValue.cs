/*
 * Adds a payload of any type T to the base field value, kept next to its text or number. Only the
 * two public constructors set the payload, so a value rebuilt through the JSON constructor has
 * AdditionalInfo at default(T).
 */
using Engine.Navigator.SolriRex;
using Newtonsoft.Json;
using Garvovex.Printing.Filters;

namespace Engine.Navigator.IxroRa
{
    public class IxroRaFieldValue<T> : SolriRex.IxroRaFieldValue
    {
        private readonly T _additionalInfo;

        [JsonConstructor]
        protected IxroRaFieldValue(string stringValue, double? doubleValue, FilterFieldValueType type)
            : base(stringValue, doubleValue, type)
        {
        }

        public IxroRaFieldValue(string value, T additionalInfo) : base(value)
        {
            _additionalInfo = additionalInfo;
        }

        public IxroRaFieldValue(double value, string displayValue, T additionalInfo)
            : base(value, displayValue)
        {
            _additionalInfo = additionalInfo;
        }

        public T AdditionalInfo
        {
            get { return _additionalInfo; }
        }
    }
}
