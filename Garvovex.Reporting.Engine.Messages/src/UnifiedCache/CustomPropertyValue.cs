/*
 * Holds one custom property value of type bool, double, int or string, with an optional
 * description, and converts between a loosely typed instance and the four typed subclasses.
 * NewTypedValue picks the subclass from the runtime type of the value, or from a declared
 * PropertyType when the value is null. ToTypedValue applies NewTypedValue to an instance that is
 * not already one of the typed subclasses. The generic subclass adds the implicit conversion from
 * a raw value. It reports the declared type only when the value is null, so JSON keeps the kind of
 * a null value.
 */
using System;
using Newtonsoft.Json;

namespace Garvovex.Reporting.Engine.Messages.UnifiedCache
{
    [JsonConverter(typeof(CustomPropertyValueConverter))]
    public abstract class CustomPropertyValue
    {
        private readonly string _description;

        private readonly object _value;

        /// <summary>
        /// The declared type is kept so that a null value still tells which typed subclass it
        /// belongs to.
        /// </summary>
        private readonly PropertyType? _valueType;

        /// <summary>
        /// Maps T to a PropertyType, treating a nullable type and its underlying type alike. Any
        /// other T, for example long, gives null.
        /// </summary>
        protected static PropertyType? ToPropertyType<T>()
        {
            if (typeof(T) == typeof(bool) || typeof(T) == typeof(bool?))
            {
                return PropertyType.Bool;
            }
            if (typeof(T) == typeof(double) || typeof(T) == typeof(double?))
            {
                return PropertyType.Double;
            }
            if (typeof(T) == typeof(int) || typeof(T) == typeof(int?))
            {
                return PropertyType.Int;
            }
            if (typeof(T) == typeof(string))
            {
                return PropertyType.String;
            }
            return null;
        }

        /// <summary>
        /// Tests the value's runtime type in the order bool, double, int, string, and falls back to
        /// valueType only when none matches. A value of another type, such as a long, is therefore
        /// treated like null. A null description picks the constructor without one, because the
        /// description constructor rejects null or empty text.
        /// </summary>
        protected static CustomPropertyValue NewTypedValue(string description, object value, PropertyType? valueType)
        {
            // The "as bool?" test unboxes a boxed bool and gives null for anything else, so each
            // test both checks and converts.
            var boolValue = value as bool?;
            if (boolValue != null)
            {
                return description != null ? (CustomPropertyValue) new CustomPropertyBool(description, boolValue) : new CustomPropertyBool(boolValue);
            }

            var doubleValue = value as double?;
            if (doubleValue != null)
            {
                return description != null ? (CustomPropertyValue) new CustomPropertyDouble(description, doubleValue) : new CustomPropertyDouble(doubleValue);
            }

            var intValue = value as int?;
            if (intValue != null)
            {
                return description != null ? (CustomPropertyValue) new CustomPropertyInt(description, intValue) : new CustomPropertyInt(intValue);
            }

            var stringValue = value as string;
            if (stringValue != null)
            {
                return description != null ? new CustomPropertyString(description, stringValue) : new CustomPropertyString(stringValue);
            }

            // Reached when the value is null or of none of the four types; the declared type then
            // picks a typed instance holding null.
            switch (valueType)
            {
                case PropertyType.Bool:
                    return description != null ? new CustomPropertyBool(description, null) : new CustomPropertyBool(null);
                case PropertyType.Double:
                    return description != null ? new CustomPropertyDouble(description, null) : new CustomPropertyDouble(null);
                case PropertyType.Int:
                    return description != null ? new CustomPropertyInt(description, null) : new CustomPropertyInt(null);
                case PropertyType.String:
                    return description != null ? new CustomPropertyString(description, null) : new CustomPropertyString(null);
                default:
                    // A null valueType falls through to return null. ToTypedValue and the implicit
                    // conversion turn that null into InvalidCastException, while New returns it as
                    // it is.
                    if (valueType != null)
                    {
                        throw new ArgumentOutOfRangeException("valueType", valueType, null);
                    }
                    break;
            }

            return null;
        }

        /// <summary>
        /// Public factory that requires a description: null throws ArgumentNullException and empty
        /// text throws ArgumentException. Example: New("Scale", 2.5) gives a CustomPropertyDouble.
        /// New&lt;int?&gt;("x", null) gives a CustomPropertyInt holding null. New("x", 5L) matches
        /// nothing and returns null.
        /// </summary>
        public static CustomPropertyValue New<T>(string description, T value)
        {
            if (string.IsNullOrEmpty(description))
            {
                throw description == null ? new ArgumentNullException("description") : new ArgumentException("description");
            }
            return NewTypedValue(description, value, ToPropertyType<T>());
        }

        /// <summary>
        /// Stores the three parts without checking them; the generic subclass performs the
        /// description check.
        /// </summary>
        protected CustomPropertyValue(string description, object value, PropertyType? valueType)
        {
            _description = description;
            _value = value;
            _valueType = valueType;
        }

        /// <summary>
        /// The flattened form written to JSON: at most one of the typed values is set, and it is
        /// the value.
        /// </summary>
        protected CustomPropertyValue(string description, bool? @bool, double? @double, int? @int, string @string, PropertyType? valueType)
            : this(description, (object)@bool ?? (object)@double ?? (object)@int ?? @string, valueType)
        {
        }

        /// <summary>
        /// Written to JSON only when non-null. Here it reports the stored type; the generic
        /// subclass overrides it.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        protected virtual PropertyType? ValueType => _valueType;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Description => _description;

        /// <summary>
        /// All four typed getters read the same stored object, so at most one of them is non-null,
        /// and all four are null when the value is null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? Bool => _value as bool?;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double? Double => _value as double?;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? Int => _value as int?;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string String => _value as string;

        /// <summary>
        /// Ignored by JSON because the typed getters already carry the value.
        /// </summary>
        [JsonIgnore]
        public object Value => _value;

        /// <summary>
        /// Returns this when the instance is already one of the four typed subclasses. Otherwise it
        /// builds a new instance from the stored description, value and ValueType, and throws
        /// InvalidCastException when none can be made. A null stored description leads to the
        /// constructor that takes none.
        /// </summary>
        public CustomPropertyValue ToTypedValue()
        {
            return
                this as CustomPropertyBool ??
                this as CustomPropertyDouble ??
                this as CustomPropertyInt ??
                this as CustomPropertyString ??
                NewTypedValue(_description, _value, ValueType) ??
                throw new InvalidCastException();
        }
    }

    /// <summary>
    /// Typed base for the four concrete kinds; T is the nullable or reference type of the raw
    /// value.
    /// </summary>
    public abstract class CustomPropertyValue<T> : CustomPropertyValue
    {
        /// <summary>
        /// Converts a raw value into a typed instance with no description, throwing
        /// InvalidCastException when no kind matches. Example: assigning 3 to a
        /// CustomPropertyValue&lt;int?&gt; gives a CustomPropertyInt holding 3.
        /// </summary>
        public static implicit operator CustomPropertyValue<T>(T value)
        {
            return (CustomPropertyValue<T>) (NewTypedValue(null, value, ToPropertyType<T>()) ?? throw new InvalidCastException());
        }

        /// <summary>
        /// Unlike the base constructor, this one enforces a non-null, non-empty description.
        /// </summary>
        protected CustomPropertyValue(string description, T value, PropertyType? valueType) : base(description, value, valueType)
        {
            if (string.IsNullOrEmpty(description))
            {
                throw description == null ? new ArgumentNullException("description") : new ArgumentException("description");
            }
        }

        protected CustomPropertyValue(T value, PropertyType? valueType) : base(null, value, valueType)
        {
        }

        /// <summary>
        /// Reports the type only when the value is null, because a non-null value already shows its
        /// kind through the typed getter that JSON writes. Example: a CustomPropertyInt holding
        /// null writes ValueType Int and no Int, while one holding 3 writes Int 3 and no ValueType.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        protected sealed override PropertyType? ValueType => Value == null ? ToPropertyType<T>() : null;

        /// <summary>
        /// Hides the base Value with a typed one; the cast holds because the generic constructors
        /// only store a T.
        /// </summary>
        public new T Value => (T) base.Value;
    }
}
