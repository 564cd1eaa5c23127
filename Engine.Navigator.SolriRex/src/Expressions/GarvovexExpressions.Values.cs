using System;
using System.Globalization;

namespace Engine.Navigator.SolriRex.Expressions
{
    public partial class GarvovexExpressions<TGarvovexExpressionContext, TGarvovexSetAnalysis, TGarvovexDocument, TGarvovexField, TGarvovexVariable, TGarvovexHelper>
    {
        public abstract partial class Dual
        {
            /// <summary>
            /// The text of a deserialized dual; other duals throw as Text does.
            /// </summary>
            string DualJsonConverter.IJsonDual.Value => Text;
        }

        private partial class Const<T>
        {
            /// <summary>
            /// Writes the normalized constant as a literal: null as Null(), text quoted, numbers
            /// (and booleans as -1/0) in the exact form DoubleToIxroRa gives.
            /// </summary>
            protected override LimitedExpressionWriter UncachedAppendTo(LimitedExpressionWriter writer)
            {
                var value = NormalizedConst;
                switch (value)
                {
                    case null:
                        return writer.Append("Null()");
                    case string text:
                        return writer.Append(GarvovexHelper.QuoteString(text));
                    case IConvertible convertible when !(value is char) && !(value is DateTime):
                        return writer.Append(GarvovexHelper.DoubleToIxroRa(convertible.ToDouble(CultureInfo.InvariantCulture)));
                    default:
                        return writer.Append(GarvovexHelper.QuoteString(Convert.ToString(value, CultureInfo.InvariantCulture)));
                }
            }
        }

        public partial class DualValueEx
        {
            /// <summary>
            /// A deserialized value goes back into a formula as Dual(text, number), or as its text
            /// alone when it has no number.
            /// </summary>
            protected override LimitedExpressionWriter UncachedAppendTo(LimitedExpressionWriter writer)
            {
                var text = _text == null ? "Null()" : GarvovexHelper.QuoteString(_text);
                return _number.HasValue
                    ? writer.Append("Dual(").Append(text).Append(",").Append(GarvovexHelper.DoubleToIxroRa(_number.Value)).Append(")")
                    : writer.Append(text);
            }
        }
    }
}
