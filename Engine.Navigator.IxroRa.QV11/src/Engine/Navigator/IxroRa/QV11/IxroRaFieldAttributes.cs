/*
 * Converts field attribute type codes. The extensions read and write the stored short code as a
 * FieldAttributesType by plain casts. A second extension maps each enum value to the broader
 * column type of text, numeric or date-time.
 */
using Garvovex.IxroRa11;

namespace Engine.Navigator.IxroRa.QV11
{
    using Garvovex.Reporting.Engine.Messages;

    internal static class FieldAttributesExtensions
    {
        public static FieldAttributesType GetTypeEx(this IFieldAttributes @this)
        {            
            // The cast does not check the value, so an undefined code becomes an enum value that
            // ToColumnType rejects with InvalidCastException.
            return (FieldAttributesType)@this.Type;
        }

        public static void SetTypeEx(this IFieldAttributes @this, FieldAttributesType newType)
        {
            @this.Type = (short)newType;
        }
    }

    internal static class FieldAttributesTypeExtensions
    {
        public static ColumnType ToColumnType(this FieldAttributesType @this)
        {
            switch (@this)
            {
                // Unknown falls back to text instead of failing; only values outside the listed
                // cases reach the throwing default branch.
                case FieldAttributesType.Unknown:
                case FieldAttributesType.Text:
                    return ColumnType.Text;
                case FieldAttributesType.Real:
                    return ColumnType.Numeric;
                case FieldAttributesType.Date:
                case FieldAttributesType.Time:
                case FieldAttributesType.Timestamp:
                case FieldAttributesType.Interval:
                    return ColumnType.DateTime;
                case FieldAttributesType.Integer:
                case FieldAttributesType.Fix:
                case FieldAttributesType.Money:
                    return ColumnType.Numeric;
                default:
                    throw new System.InvalidCastException("Unsupported FieldAttributesType value");
            }            
        }
    }

}
