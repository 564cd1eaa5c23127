/*
 * Settings for a property whose value is picked from a list, holding that list in one of the four
 * typed collections. The JSON constructor turns each incoming value into its typed form. It then
 * wraps the array in the collection class that matches when every item is of the same kind, so
 * GetPropertyType can read the type off that class.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

namespace Garvovex.Reporting.Engine.Messages.UnifiedCache
{
    public class CustomPropertyValueListSettings : CustomPropertySettings
    {
        /// <summary>
        /// Used by JSON. A null or empty array leaves Values null rather than empty. Mixed kinds,
        /// such as one bool and one string, throw InvalidCastException, as does any value that
        /// ToTypedValue cannot type.
        /// </summary>
        [JsonConstructor]
        protected CustomPropertyValueListSettings(CustomPropertyValue[] values)
        {
            if (values == null || values.Length == 0)
            {
                Values = null;
            }
            else
            {
                var enumerable = Array.ConvertAll(values, cpv => cpv.ToTypedValue());

                // The checks run bool, double, int, string; a list that is all of one kind passes
                // exactly one of them.
                if (enumerable.All(v => v is CustomPropertyBool))
                {
                    Values = new CustomPropertyBools(enumerable.Cast<CustomPropertyBool>());
                }
                else if (enumerable.All(v => v is CustomPropertyDouble))
                {
                    Values = new CustomPropertyDoubles(enumerable.Cast<CustomPropertyDouble>());
                }
                else if (enumerable.All(v => v is CustomPropertyInt))
                {
                    Values = new CustomPropertyInts(enumerable.Cast<CustomPropertyInt>());
                }
                else if (enumerable.All(v => v is CustomPropertyString))
                {
                    Values = new CustomPropertyStrings(enumerable.Cast<CustomPropertyString>());
                }
                else
                {
                    throw new InvalidCastException();
                }
            }
        }

        public CustomPropertyValueListSettings()
        {
        }

        /// <summary>
        /// Derives the type from the runtime class of Values. It returns null when Values is null,
        /// including after the JSON constructor received an empty list.
        /// </summary>
        public override PropertyType? GetPropertyType()
        {
            if (Values is CustomPropertyBools)
            {
                return PropertyType.Bool;
            }
            if (Values is CustomPropertyDoubles)
            {
                return PropertyType.Double;
            }
            if (Values is CustomPropertyInts)
            {
                return PropertyType.Int;
            }
            if (Values is CustomPropertyStrings)
            {
                return PropertyType.String;
            }
            return null;
        }

        /// <summary>
        /// Always ValueList, whatever Values holds.
        /// </summary>
        public override PropertyKind? GetPropertyKind()
        {
            return PropertyKind.ValueList;
        }

        public ValueListType Kind { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public CustomPropertyValues Values { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public CustomPropertyValue UnknownValue { get; set; }
    }
}
