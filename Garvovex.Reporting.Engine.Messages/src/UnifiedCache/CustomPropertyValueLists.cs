/*
 * Defines the four concrete value kinds: bool, double, int and string. Each kind fixes its
 * PropertyType and offers a constructor with a required description, one without, and an implicit
 * conversion from the raw value. Null is a valid value for each kind, and the fixed PropertyType
 * is what lets JSON keep the kind of a null value.
 */
using System;

namespace Garvovex.Reporting.Engine.Messages.UnifiedCache
{
    public class CustomPropertyBool : CustomPropertyValue<bool?>
    {
        /// <summary>
        /// Converts without a description, so a raw value can be used wherever this kind is
        /// expected.
        /// </summary>
        public static implicit operator CustomPropertyBool(bool? value)
        {
            return new CustomPropertyBool(value);
        }

        /// <summary>
        /// Throws when the description is null or empty, through the generic base constructor.
        /// </summary>
        public CustomPropertyBool(string description, bool? value) : base(description, value, PropertyType.Bool)
        {
        }

        public CustomPropertyBool(bool? value) : base(value, PropertyType.Bool)
        {
        }
    }

    public class CustomPropertyDouble : CustomPropertyValue<double?>
    {
        public static implicit operator CustomPropertyDouble(double? value)
        {
            return new CustomPropertyDouble(value);
        }

        public CustomPropertyDouble(string description, double? value) : base(description, value, PropertyType.Double)
        {
        }

        public CustomPropertyDouble(double? value) : base(value, PropertyType.Double)
        {
        }
    }

    public class CustomPropertyInt : CustomPropertyValue<int?>
    {
        public static implicit operator CustomPropertyInt(int? value)
        {
            return new CustomPropertyInt(value);
        }

        public CustomPropertyInt(string description, int? value) : base(description, value, PropertyType.Int)
        {
        }

        public CustomPropertyInt(int? value) : base(value, PropertyType.Int)
        {
        }
    }

    public class CustomPropertyString : CustomPropertyValue<string>
    {
        public static implicit operator CustomPropertyString(string value)
        {
            return new CustomPropertyString(value);
        }

        public CustomPropertyString(string description, string value) : base(description, value, PropertyType.String)
        {
        }

        public CustomPropertyString(string value) : base(value, PropertyType.String)
        {
        }
    }
}
