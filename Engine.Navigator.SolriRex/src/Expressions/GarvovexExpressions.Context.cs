/*
 * Part of the nested Context class: each method turns its Dual arguments into an expression node
 * (mostly a RuntimeFuncDual named after the method) rather than computing a value. The JSON
 * methods build text that mixes literal serialized JSON with embedded sub-expressions, so values
 * found during serialization are written as live expressions. Arguments flagged by
 * GetRequireJsonEscape are a shared concern: most text functions refuse them with an exception,
 * while Concat accepts them and carries the flag into its result. The Concat and ToJson overloads
 * fill in defaults and hand off to one full-argument method each.
 */
using System;
using System.CodeDom;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Newtonsoft.Json;


namespace Engine.Navigator.SolriRex.Expressions
{
    public partial class GarvovexExpressions<TGarvovexExpressionContext, TGarvovexSetAnalysis, TGarvovexDocument, TGarvovexField, TGarvovexVariable, TGarvovexHelper>
    {
        private partial class Context :
            GarvovexExpressions<TGarvovexExpressionContext, TGarvovexSetAnalysis, TGarvovexDocument, TGarvovexField, TGarvovexVariable, TGarvovexHelper>.IContext,
            GarvovexExpressions<TGarvovexExpressionContext, TGarvovexSetAnalysis, TGarvovexDocument, TGarvovexField, TGarvovexVariable, TGarvovexHelper>.ISystemFields

        {
            #region JSON
            /// <summary>
            /// Serializes an object into a DualJson whose output splices sub-expressions into the
            /// literal JSON text. A Dual argument is not serialized; it goes through the
            /// ToJson(Dual) formula instead.
            /// </summary>
            public DualJson<T> ToJson<T>(T @object)
                where T : class
            {
                var dualJsonObject = @object as Dual;
                if (!ReferenceEquals(dualJsonObject, null)) return new RuntimeDualJson<T>(ToJson(dualJsonObject), DualPrecedence.AdditionSubtractionAndConcatenation);

                // The custom resolver wraps the default one and records each sub-expression it
                // meets in FoundSubExpressions, keyed by the placeholder text that ends up in the
                // JSON.
                var jsonSerializerSettings = new JsonSerializerSettings();
                var kvc = new ToJsonDualContractResolver(jsonSerializerSettings.ContractResolver, this);
                jsonSerializerSettings.ContractResolver = kvc;

                var jsonObject = JsonConvert.SerializeObject(@object, Formatting.None, jsonSerializerSettings);

                // Placeholders are looked up in this quoted text, so token offsets refer to it and
                // not to the raw JSON.
                var qvJsonText = GarvovexHelper.QuoteString(jsonObject);
                // Starts with one literal segment covering the whole text. Each placeholder, in
                // order of first case-insensitive match, splits the literal segment that fully
                // contains it into before, placeholder and after parts. Empty parts are dropped.
                // Example: text length 20, placeholder at 5 with length 6 gives [0,5) literal,
                // [5,11) expression, [11,20) literal.
                var tokens = kvc.FoundSubExpressions
                    .Select(fse => new { definition = $"\"{fse.Key}\"", fse.Value })
                    .Select(fse => new { definition = fse.definition, dual = fse.Value, startIndex = qvJsonText.IndexOf(fse.definition, StringComparison.InvariantCultureIgnoreCase) })
                    .OrderBy(fse => fse.startIndex)
                    .Aggregate(new { startIndex = 0, endIndex = qvJsonText.Length, definition = (string)null, dual = (IDual)null }.ToEnumerable().ToList(), (source, element) =>
                        source.SelectMany(t =>
                            t.dual == null && t.startIndex <= element.startIndex && t.endIndex >= element.startIndex + element.definition.Length ? new[]
                            {
                                new {startIndex = t.startIndex, endIndex = element.startIndex, definition = t.definition, dual = t.dual},
                                new {startIndex = element.startIndex, endIndex = element.startIndex + element.definition.Length, definition = element.definition, dual = element.dual},
                                new {startIndex = element.startIndex + element.definition.Length, endIndex = t.endIndex, definition = t.definition, dual = t.dual},
                            } : new[] {t})
                            .Where(t => t.startIndex < t.endIndex)
                            .ToList())
                    .ToArray();

                // Replays the tokens in order: literal segments are written as substrings, and
                // placeholder segments are written as their sub-expressions.
                return new RuntimeDualJson<T>(writer => tokens.Aggregate(writer, (innerWriter, token) => token.dual == null ? innerWriter.Write(qvJsonText.Substring(token.startIndex, token.endIndex - token.startIndex)) : innerWriter.WriteExpression(token.dual)), DualPrecedence.AdditionSubtractionAndConcatenation);
            }

            /// <summary>
            /// All ToJson overloads that take additional info end here; the formula result is
            /// tagged with addition/concatenation precedence.
            /// </summary>
            private Dual ToJson<T>(Dual dual, bool useAlternateFormat, string alternateFormat, DualJson<T> additionalInfo) where T : class
            {
                var expr = ToJsonWithAddionalInfo(this, dual, useAlternateFormat, alternateFormat, additionalInfo);
                return RuntimeMathDual.DualExpression(expr, DualPrecedence.AdditionSubtractionAndConcatenation);
            }

            public Dual ToJson<T>(Dual dual, bool useAlternateFormat, string alternateFormat, T additionalInfo)
                where T : class
            {
                // The additional-info object is first serialized by ToJson<T>(T), so any
                // sub-expressions it holds are spliced in.
                return ToJson(dual, useAlternateFormat, alternateFormat, ToJson(additionalInfo));
            }

            public Dual ToJson<T>(Dual dual, bool useAlternateFormat, string alternateFormat, Expression<IxroRaFormula<T>> additionalInfo)
                where T : class
            {
                // A null expression means no additional info; the cast picks the private DualJson
                // overload.
                if (additionalInfo == null) return ToJson(dual, useAlternateFormat, alternateFormat, (DualJson<T>)null);

                // The lambda is normalized and compiled into a delegate. Invoking it with this
                // context yields the additional-info object, which is then serialized like any
                // other.
                var additionalInfoExpressionTranslator = ExpressionRewriter.Compile(ExpressionRewriter.Normalize(additionalInfo));
                var additionalInfoExpression = ToJson(additionalInfoExpressionTranslator(this));
                return ToJson(dual, useAlternateFormat, alternateFormat, additionalInfoExpression);
            }
            #endregion

            #region Custom methods

            public FuncDual IsNum(Dual expr)
            {
                // A JSON-escaped argument is rejected, not wrapped.
                if (GetRequireJsonEscape(expr)) throw ExceptionManager.JsonObjectExpressionNotSupportedInFunction(MethodBase.GetCurrentMethod(), nameof(expr));

                return new RuntimeFuncDual(nameof(IsNum), expr);
            }

            public FuncDual IsText(Dual expr)
            {
                if (GetRequireJsonEscape(expr)) throw ExceptionManager.JsonObjectExpressionNotSupportedInFunction(MethodBase.GetCurrentMethod(), nameof(expr));

                return new RuntimeFuncDual(nameof(IsText), expr);
            }

            public Dual Concat(Dual expr)
            {
                // The Concat overloads fill missing parts with defaults (no set analysis,
                // modifier, delimiter or sort weight) and forward to the five-argument form.
                return Concat(default(TGarvovexSetAnalysis), default(ConcatModifier?), expr, null, null);
            }

            public Dual Concat(Dual expr, Dual delimiter)
            {
                return Concat(default(TGarvovexSetAnalysis), default(ConcatModifier?), expr, delimiter, null);
            }

            public Dual Concat(ConcatModifier? modifier, Dual expr)
            {
                return Concat(default(TGarvovexSetAnalysis), modifier, expr, null, null);
            }

            public Dual Concat(ConcatModifier? modifier, Dual expr, Dual delimiter)
            {
                return Concat(default(TGarvovexSetAnalysis), modifier, expr, delimiter, null);
            }

            public Dual Concat(TGarvovexSetAnalysis setAnalysis, Dual expr, Dual delimiter)
            {
                return Concat(setAnalysis, default(ConcatModifier?), expr, delimiter, null);
            }

            public Dual Concat(TGarvovexSetAnalysis setAnalysis, ConcatModifier? modifiers, Dual expr, Dual delimiter)
            {
                return Concat(setAnalysis, modifiers, expr, delimiter, null);
            }

            public Dual Concat(TGarvovexSetAnalysis setAnalysis, ConcatModifier? modifiers, Dual expr, Dual delimiter, Dual sortWeight)
            {
                if (ReferenceEquals(expr, null)) throw new ArgumentNullException(nameof(expr));

                // A null modifier becomes an empty string; otherwise the enum value's invariant
                // text is uppercased.
                var qvModifier = !modifiers.HasValue ? "" : FormattableString.Invariant($"{modifiers}").ToUpperInvariant();

                // A sort weight is only accepted together with a delimiter; passing it alone
                // throws for the delimiter.
                if (!ReferenceEquals(sortWeight, null) && ReferenceEquals(delimiter, null)) throw new ArgumentNullException(nameof(delimiter));

                // The argument count follows what was supplied: expr, then delimiter, then sort
                // weight. Concat does not reject JSON-escaped input; the result is flagged when
                // expr or delimiter is flagged. The sort weight does not affect the flag.
                if (ReferenceEquals(delimiter, null))
                    return new RuntimeFuncDual(nameof(Concat), GetRequireJsonEscape(expr), setAnalysis, qvModifier, expr);
                else if (ReferenceEquals(sortWeight, null))
                    return new RuntimeFuncDual(nameof(Concat), GetRequireJsonEscape(expr) || GetRequireJsonEscape(delimiter), setAnalysis, qvModifier, expr, delimiter);
                else
                    return new RuntimeFuncDual(nameof(Concat), GetRequireJsonEscape(expr) || GetRequireJsonEscape(delimiter), setAnalysis, qvModifier, expr, delimiter, sortWeight);
            }

            public Dual Chr(Dual n)
            {
                if (GetRequireJsonEscape(n)) throw ExceptionManager.JsonObjectExpressionNotSupportedInFunction(MethodBase.GetCurrentMethod(), nameof(n));

                return new RuntimeFuncDual(nameof(Chr), n);
            }

            private Dual EscapeValidJsonChars(Dual dual)
            {
                // The input must not already be JSON-escaped, which prevents escaping twice.
                if (GetRequireJsonEscape(dual)) throw ExceptionManager.JsonObjectExpressionNotSupportedInFunction(MethodBase.GetCurrentMethod(), nameof(dual));

                var dualExpression = EscapeValidJsonCharsFormula(this, dual);
                // The result is constructed with the flag set to true, as Concat does for flagged
                // input. As a result, functions that check GetRequireJsonEscape will reject it.
                return new RuntimeFuncDual(writer => writer.WriteExpression(dualExpression), true);
            }

            public Dual Replace(Dual s, Dual fromstring, Dual tostring)
            {
                // Only the first flagged argument is reported, checked in the order s, fromstring,
                // tostring.
                var jsonArgumentName = GetRequireJsonEscape(s) ? nameof(s) : GetRequireJsonEscape(fromstring) ? nameof(fromstring) : GetRequireJsonEscape(tostring) ? nameof(tostring) : null;
                if (jsonArgumentName != null) throw ExceptionManager.JsonObjectExpressionNotSupportedInFunction(MethodBase.GetCurrentMethod(), jsonArgumentName);

                return new RuntimeFuncDual(nameof(Replace), s, fromstring, tostring);
            }

            #region JSON
            public Dual ToJson(Dual dual)
            {
                // A null number format is passed on to ToJsonFormula.
                return ToJson(dual, null);
            }

            public Dual ToJson(Dual dual, string numberFormat)
            {
                // Builds the conversion through ToJsonFormula and tags it with
                // addition/concatenation precedence, the same tagging the additional-info path
                // uses.
                var expr = ToJsonFormula(this, dual, numberFormat);
                return RuntimeMathDual.DualExpression(expr, DualPrecedence.AdditionSubtractionAndConcatenation);
            }
            #endregion

            #endregion

            #region Native IxroRa methods

            #region Text Functions

            public Dual IsNull(Dual dual)
            {
                if (GetRequireJsonEscape(dual)) throw ExceptionManager.JsonObjectExpressionNotSupportedInFunction(MethodBase.GetCurrentMethod(), nameof(dual));

                return new RuntimeFuncDual(nameof(IsNull), dual);
            }

            public Dual Num(Dual expr)
            {
                // String and double constants are returned as they are, before the JSON-escape
                // check, so no Num call wraps them.
                if (expr is Const<string> || expr is Const<double>) return expr;
                if (GetRequireJsonEscape(expr)) throw ExceptionManager.JsonObjectExpressionNotSupportedInFunction(MethodBase.GetCurrentMethod(), nameof(expr));

                return new RuntimeFuncDual(nameof(Num), expr);
            }

            public Dual Num(Dual expr, Dual format, Dual decimalSeparator, Dual thousandSeprator)
            {
                // Reports the first flagged argument in the order expr, format, decimalSeparator,
                // thousandSeprator; all four are then passed to Num.
                var jsonArgumentName = GetRequireJsonEscape(expr) ? nameof(expr) : GetRequireJsonEscape(format) ? nameof(format) : GetRequireJsonEscape(decimalSeparator) ? nameof(decimalSeparator) : GetRequireJsonEscape(thousandSeprator) ? nameof(thousandSeprator) : null;
                if (jsonArgumentName != null) throw ExceptionManager.JsonObjectExpressionNotSupportedInFunction(MethodBase.GetCurrentMethod(), jsonArgumentName);

                return new RuntimeFuncDual(nameof(Num), expr, format, decimalSeparator, thousandSeprator);
            }

            public Dual Text(Dual expr)
            {
                // Like IsNull and Num, Text refuses JSON-escaped input instead of wrapping it.
                if (GetRequireJsonEscape(expr)) throw ExceptionManager.JsonObjectExpressionNotSupportedInFunction(MethodBase.GetCurrentMethod(), nameof(expr));

                return new RuntimeFuncDual(nameof(Text), expr);
            }

            #endregion


            #endregion
        }
    }
}
