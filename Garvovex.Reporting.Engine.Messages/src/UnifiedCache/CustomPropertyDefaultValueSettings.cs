/*
 * Settings with a typed default value, which is omitted from JSON when null.
 */
namespace Garvovex.Reporting.Engine.Messages.UnifiedCache {

    public abstract class CustomPropertyDefaultValueSettings<TValueType, T> : CustomPropertySettings
        where TValueType : CustomPropertyValue<T> {

        /// <summary>
        /// Maps the value type by exact type match, so a subclass of CustomPropertyString, say,
        /// yields null rather than String.
        /// </summary>
        public override PropertyType? GetPropertyType() {
            return typeof(TValueType) == typeof(CustomPropertyBool) ? PropertyType.Bool
                : typeof(TValueType) == typeof(CustomPropertyDouble) ? PropertyType.Double
                : typeof(TValueType) == typeof(CustomPropertyInt) ? PropertyType.Int
                : typeof(TValueType) == typeof(CustomPropertyString) ? PropertyType.String
                : (PropertyType?)null;
        }

        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public TValueType DefaultValue { get; set; }
    }
}
