/*
 * Holds one filter condition (field, operation, raw value) and converts its value to the CLR type
 * chosen by Type, giving null whenever conversion is not possible.
 */
using System;
using System.Globalization;
using System.Reflection;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class QueryFilter
    {
        public const string DatetimeFormat = "yyyyMMdd";

        public string Field { get; set; }
        public QueryFilterOperation Op { get; set; }
        public string Value { get; set; }
        public DateTime DateTimeValue { get; set; }
        public QueryFilterFieldType Type { get; set; }
        public string[] NestedProperties { get; set; }

        /// <summary>
        /// srcType is read only for Enum filters, where it supplies the property whose type the
        /// value is parsed into.
        /// </summary>
        public object CastValue(Type srcType = null)
        {
            object castedValue = null;
            
            switch(Type)
            {
                case QueryFilterFieldType.String:
                    castedValue = Value;
                    break;
                // bool.TryParse accepts "true" or "false" in any letter case; anything else leaves
                // null.
                case QueryFilterFieldType.Boolean:
                    bool boolResult;
                    if (bool.TryParse(Value, out boolResult))
                    {
                        castedValue = boolResult;
                    }
                    break;
                // Uses DateTimeValue; Value is ignored here.
                case QueryFilterFieldType.DateTime:
                    castedValue = DateTimeValue;                    
                    break;
                case QueryFilterFieldType.Number:
                    double doubleNumber;
                    // Invariant culture with Float style: "1.5" gives 1.5, while "1,5" fails and
                    // leaves null.
                    if (double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out doubleNumber))
                    {
                        castedValue = doubleNumber;
                    }

                    break;
                case QueryFilterFieldType.Guid:
                    Guid guid;
                    if(Guid.TryParse(Value, out guid))
                    {
                        castedValue = guid;
                    }
                    break;
                case QueryFilterFieldType.Enum:
                    if(srcType != null)
                    {
                        PropertyInfo property = srcType.GetProperty(Field);
                        // IsDefined with a string matches member names exactly, so a different
                        // letter case or a numeric string leaves null.
                        if(Value != null && property != null && Enum.IsDefined(property.PropertyType, Value))
                        {
                            castedValue = Enum.Parse(property.PropertyType, Value);
                        }
                    }
                    break;
            }
            // A Type with no matching case also returns null.
            return castedValue;
        }
    }
}
