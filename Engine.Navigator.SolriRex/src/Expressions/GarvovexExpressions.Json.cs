using System;
using System.Linq;

namespace Engine.Navigator.SolriRex.Expressions
{
    public partial class GarvovexExpressions<TGarvovexExpressionContext, TGarvovexSetAnalysis, TGarvovexDocument, TGarvovexField, TGarvovexVariable, TGarvovexHelper>
    {
        private partial class Context
        {
            /// <summary>
            /// Builds the JSON formulas. A dual becomes
            /// {"text":"...","number":"mantissa*2^(exponent)"} (number null for text, the whole
            /// object null for a null value), optionally with "additionalInfo"; this is the shape
            /// DualValueEx and DualValue&lt;T&gt; read back. The characters the engine cannot put
            /// in its text (QvJsonCharsToEscape) are escaped inside the formula, the rest after
            /// evaluation.
            /// </summary>
            static Context()
            {
                EscapeValidJsonCharsFormula = QvJsonCharsToEscape.Aggregate(
                    (Func<Context, Dual, Dual>)((ctx, dual) => dual),
                    (formula, map) => Combine(formula, (ctx, dual) => ctx.Replace(dual, ctx.ExternalFormula(map.QvCharString), map.JsonCharString)));

                ToJsonFormula = (ctx, dual, numberFormat) => JsonDual(ctx, dual, numberFormat, null);

                ToJsonWithAddionalInfo = (ctx, dual, useAlternateFormat, alternateFormat, additionalInfo) =>
                    JsonDual(ctx, dual, useAlternateFormat ? alternateFormat : null, additionalInfo);
            }

            private static Dual JsonDual(Context ctx, Dual dual, string numberFormat, Dual additionalInfo)
            {
                var text = numberFormat == null ? ctx.Text(dual) : new RuntimeFuncDual("Num", dual, (Dual)numberFormat);
                var number = ctx.ExternalFormula(GarvovexHelper.GetNumberAsSpecialText(dual.ToString()));
                var json = "{\"text\":\"" + ctx.EscapeValidJsonChars(text) + "\",\"number\":"
                           + ctx.If(ctx.IsNum(dual), "\"" + number + "\"", "null");
                json = ReferenceEquals(additionalInfo, null) ? json + "}" : json + ",\"additionalInfo\":" + additionalInfo + "}";
                return ctx.If(ctx.IsNull(dual), "null", json);
            }
        }
    }
}
