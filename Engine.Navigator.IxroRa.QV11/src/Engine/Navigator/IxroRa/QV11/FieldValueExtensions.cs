/*
 * Converts a field value into an IxroRaFieldValue or a filter value. In both conversions the
 * IsNumeric flag chooses between a text-only form and a form that carries the number.
 */
using Garvovex.Printing.Filters;
using Garvovex.IxroRa11;

namespace Engine.Navigator.IxroRa.QV11
{
    using SolriRex = Engine.Navigator.SolriRex.IxroRaFieldValue;

    internal static class FieldValueExtensions
    {
        public static SolriRex ToIxroRaFieldValue(this IFieldValue @this)
        {
            var text = @this.Text;

            if (!@this.IsNumeric)
            {
                return new SolriRex(text);
            }

            var number = @this.Number;

            // Numeric values keep their text as well, so the displayed form travels with the
            // number.
            return new SolriRex(number, text);
        }


        public static FilterFieldValue ToFilterFieldValue(this IFieldValue @this)
        {
            if (!@this.IsNumeric)
            {
                return new FilterFieldValue(@this.Text, FilterFieldValueType.String);
            }

            // Unlike the other conversion, the numeric filter value carries only the number and
            // drops the text.
            return new FilterFieldValue(@this.Number);
        }
    }
}
