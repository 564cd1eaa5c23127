using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Garvovex.Reporting.Engine.Messages.UnifiedCache {
    /// <summary>
    /// Read-only converter: CanWrite is false, so writing falls back to default serialization.
    /// </summary>
    internal class CustomPropertyValueConverter : JsonConverter {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            throw new NotSupportedException();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
            // This currently creates the following assumptions to speed up the conversion:
            // - objectType is CustomPropertyValue or a subclass, but not JsonCustomPropertyValue which is what we're reading from the file.
            // - The constructors for the subclasses don't have validations that could fail.
            // - JsonCustomPropertyValue has a constructor with parameters passed in the order they are defined in the properties in the base class.
            var jobj = JToken.ReadFrom(reader);
            // Reads into the private untyped class first, then builds the typed value from it.
            var j = jobj.ToObject<JsonCustomPropertyValue>(serializer);
            // A JSON null gives null instead of throwing.
            return j?.ToTypedValue();
        }

        public override bool CanConvert(Type objectType) {
            // Excluding the intermediate type keeps this converter from being used again while
            // reading it.
            return objectType != typeof(JsonCustomPropertyValue)
                && objectType.IsAssignableTo<CustomPropertyValue>();
        }

        public override bool CanWrite {
            get { return false; }
        }

        /// <summary>
        /// A converter attribute on the class overrides the serializer's converters, and this one
        /// reads and writes nothing, so ToObject uses default deserialization instead of calling
        /// ReadJson again.
        /// </summary>
        [JsonConverter(typeof(StandardConverter))]
        private class JsonCustomPropertyValue : CustomPropertyValue {
            /// <summary>
            /// Parameter names match the JSON property names, so the default deserializer can bind
            /// them.
            /// </summary>
            public JsonCustomPropertyValue(string description, bool? @bool, double? @double, int? @int, string @string, PropertyType? valueType)
                : base(description, @bool, @double, @int, @string, valueType) {
            }
        }

        /// <summary>
        /// Never converts anything; it exists only to block the outer converter on
        /// JsonCustomPropertyValue.
        /// </summary>
        private class StandardConverter : JsonConverter {
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
                throw new NotSupportedException();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
                throw new NotSupportedException();
            }

            public override bool CanConvert(Type objectType) {
                return false;
            }

            public override bool CanWrite {
                get { return false; }
            }

            public override bool CanRead {
                get { return false; }
            }
        }
    }
}
