/*
 * Turns lambda-built formulas into formula text, has the document evaluate that text, and converts
 * the answer, optionally through JSON. A formula expression is normalized against a fresh Context.
 * It is then either short-circuited or compiled and run to yield a Dual, which is appended to a
 * LimitedExpressionWriter to produce the text. When the Dual reports RequireJsonEscape, the
 * document's display value goes through EscapeRemainingJsonChars before use. The static
 * constructor splits the JSON escape table in two using QvUnsupportedJsonChars, and that array
 * must exist before the split runs.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using Engine.Navigator.SolriRex;
using Newtonsoft.Json;

namespace Engine.Navigator.SolriRex.Expressions
{
    public partial class GarvovexExpressions<TGarvovexExpressionContext, TGarvovexSetAnalysis, TGarvovexDocument, TGarvovexField, TGarvovexVariable, TGarvovexHelper> : GarvovexExpressions, IGarvovexExpressions<TGarvovexExpressionContext>
        where TGarvovexExpressionContext : GarvovexExpressions<TGarvovexExpressionContext, TGarvovexSetAnalysis, TGarvovexDocument, TGarvovexField, TGarvovexVariable, TGarvovexHelper>
        where TGarvovexSetAnalysis : class, IGarvovexSetAnalysis<TGarvovexSetAnalysis>
        where TGarvovexDocument : class, IGarvovexDocument<TGarvovexExpressionContext, TGarvovexDocument, TGarvovexField>
        where TGarvovexField : class, IGarvovexField<TGarvovexExpressionContext, TGarvovexDocument, TGarvovexField>
        where TGarvovexVariable : class, IGarvovexVariable
        where TGarvovexHelper : GarvovexHelper<TGarvovexHelper>, new()
    {
        /// <summary>
        /// Shared by every instance of this closed generic type; the static constructor relies on
        /// it for QuoteString, and it is initialized before the constructor body runs because field
        /// initializers come first.
        /// </summary>
        private static readonly TGarvovexHelper GarvovexHelper = GarvovexHelper<TGarvovexHelper>.Default;

        /// <summary>
        /// Builds one escape table mapping each character to its formula-language spelling
        /// (QvCharString) and its JSON escape, then partitions it into the two static arrays
        /// declared further down.
        /// </summary>
        static GarvovexExpressions()
        {
            var jsonMap = new[]
            {
                new JsonCharMap
                {
                    // Backslash, quote and slash are spelled as quoted literals through the
                    // helper; the other named entries use chr(n) with the character's code.
                    DotNetChar = @"\",
                    QvCharString = GarvovexHelper.QuoteString(@"\"),
                    JsonCharString = @"\\",
                },
                new JsonCharMap
                {
                    DotNetChar = @"""",
                    QvCharString = GarvovexHelper.QuoteString(@""""),
                    JsonCharString = @"\""",
                },
                new JsonCharMap
                {
                    DotNetChar = @"/",
                    QvCharString = GarvovexHelper.QuoteString(@"/"),
                    JsonCharString = @"\/",
                },
                new JsonCharMap
                {
                    DotNetChar = "\b",
                    QvCharString = string.Format("chr({0})", 0x08),
                    JsonCharString = @"\b",
                },
                new JsonCharMap
                {
                    DotNetChar = "\f",
                    QvCharString = string.Format("chr({0})", 0x0C),
                    JsonCharString = @"\f",
                },
                new JsonCharMap
                {
                    DotNetChar = "\n",
                    QvCharString = string.Format("chr({0})", 0x0A),
                    JsonCharString = @"\n",
                },
                new JsonCharMap
                {
                    DotNetChar = "\r",
                    QvCharString = string.Format("chr({0})", 0x0D),
                    JsonCharString = @"\r",
                },
                new JsonCharMap
                {
                    DotNetChar = "\t",
                    QvCharString = string.Format("chr({0})", 0x09),
                    JsonCharString = @"\t",
                },
            };
            var controlChars = Enumerable.Range(0, 0x10000)
                .Select(i => (char)i)
                .Where(char.IsControl)
                .Except(jsonMap.Select(cc => cc.DotNetChar[0]))
                .Select(c => new JsonCharMap
                {
                    DotNetChar = c.ToString(),
                    QvCharString = string.Format("chr({0})", (int)c),
                    JsonCharString = string.Format(@"\u{0:x4}", (int)c),
                });
            // Materialized once so both partitions below work from the same JsonCharMap instances,
            // which lets Except remove exactly the entries picked first.
            var jsonCharsToEscape = jsonMap.Concat(controlChars).ToArray();
            // Of the named entries, backslash, quote, \n, \r and \t match; \n, \r and \t were
            // excluded from the control range, so this ends with exactly five entries.
            QvJsonCharsToEscape = jsonCharsToEscape
                .Where(m => QvUnsupportedJsonChars.Contains(m.DotNetChar[0]))
                .ToArray();
            // Everything else, namely slash, \b, \f and the remaining control characters.
            JsonCharsToEscape = jsonCharsToEscape
                .Except(QvJsonCharsToEscape)
                .ToArray();
        }

        /// <summary>
        /// Reads the flag through the IDual interface; a Dual that does not implement IDual makes
        /// this cast throw InvalidCastException.
        /// </summary>
        protected static bool GetRequireJsonEscape(Dual dual)
        {
            return ((IDual)dual).RequireJsonEscape;
        }

        private readonly TGarvovexDocument _doc;

        public GarvovexExpressions(TGarvovexDocument doc)
        {
            _doc = doc;
        }

        /// <summary>
        /// One Dual wrapping null, shared per closed generic type.
        /// </summary>
        private static readonly Dual NullValue = new Const<object>(null);

        /// <summary>
        /// Gets a Dual in one of three ways, after binding a new Context for this call. If the
        /// normalized body is already a constant Dual, it is returned without running the executor.
        /// If the body only forwards its own parameters, unchanged, to a non-null constant delegate
        /// of the same type, that delegate is run directly. Otherwise the expression is compiled
        /// and run.
        /// </summary>
        private Dual ReduceFormula<T>(Expression<T> createFormula, Func<T, Context, Dual> executor)
        {
            var context = new Context(_doc);
            var createFormulaNormalized = ExpressionRewriter.NormalizeContext(context, createFormula);
            if (createFormulaNormalized.Body is ConstantExpression bodyConstant && bodyConstant.Type.IsAssignableTo<Dual>())
                return (Dual)bodyConstant.Value;
            else if (createFormulaNormalized.Body is InvocationExpression invocation
                     && invocation.Expression.Type == createFormulaNormalized.Type
                     && invocation.Expression is ConstantExpression invocationTargetConstant
                     && invocationTargetConstant.Value != null
                     && createFormulaNormalized.Parameters.SequenceEqual(invocation.Arguments))
                return executor((T)invocationTargetConstant.Value, context);

            // Compilation happens on every call that reaches this point; nothing here caches the
            // result.
            var compiledFormula = ExpressionRewriter.Compile(createFormulaNormalized);
            return executor(compiledFormula, context);
        }

        /// <summary>
        /// The executor simply applies the formula delegate to the context.
        /// </summary>
        public Dual ReduceFormula(Expression<IxroRaFormula> createFormula)
            => ReduceFormula(createFormula, (l, c) => l(c));
        private Dual ReduceFormula<T>(Expression<IxroRaJsonFormula<T>> createFormula)
            where T : class
            => ReduceFormula(createFormula, (l, c) => l(c));

        public StringBuilder CreateFormula(Expression<IxroRaFormula> createFormula)
        {
            // The escape flag is discarded; callers get only the formula text.
            return CreateFormula(createFormula, out var _).StringBuilder;
        }

        private SolriRexBase.LimitedExpressionWriter CreateFormula(Expression<IxroRaFormula> createFormula,
            out bool requireJsonEscape)
        {
            // Reduction comes first because the escape flag and the text both come from the
            // reduced Dual.
            var reducedFormula = ReduceFormula(createFormula);
            requireJsonEscape = GetRequireJsonEscape(reducedFormula);
            return ((IDual)reducedFormula).AppendTo(new SolriRexBase.LimitedExpressionWriter(), DualPrecedence.Unknown);
        }

        private SolriRexBase.LimitedExpressionWriter CreateFormula<T>(Expression<IxroRaJsonFormula<T>> createFormula,
            out bool requireJsonEscape)
            where T : class
        {
            var reducedFormula = ReduceFormula(createFormula);
            requireJsonEscape = GetRequireJsonEscape(reducedFormula);
            return ((IDual)reducedFormula).AppendTo(new SolriRexBase.LimitedExpressionWriter(), DualPrecedence.Unknown);
        }

        public string WriteFormula(Expression<IxroRaFormula> formula)
        {
            return ((IDual)ReduceFormula(formula))
                .AppendTo(new SolriRexBase.LimitedExpressionWriter(), DualPrecedence.Unknown)
                .ToString();
        }

        /// <summary>
        /// Write the given formula to the underlying StringBuilder. Unlike the normal method, this function will not
        /// convert the result to a string.
        /// </summary>
        public StringBuilder WriteFormula(StringBuilder stringBuilder, Expression<IxroRaFormula> formula)
        {
            // Unlike the other paths, AppendTo is called without a precedence argument. Unwrap
            // receives a function returning the caller's builder, and that writer's StringBuilder
            // is returned.
            return ((IAppendableToLimitedExpressionWriter)ReduceFormula(formula))
                .AppendTo(new SolriRexBase.LimitedExpressionWriter().Unwrap(sb => stringBuilder))
                .StringBuilder;
        }

        /// <summary>
        /// Evaluate the given formula and deserialize its json result to T, throwing an exception
        /// if the parser is unable to parse it.
        /// </summary>
        public T EvaluateJsonExpression<T>(Expression<IxroRaJsonFormula<T>> expression) where T : class
        {
            // Text is built first, evaluated by the document, and, when the Dual asked for
            // escaping, replaced by an escaped copy of the display value before the string cast
            // and JSON deserialization. Text that is not valid JSON makes JsonConvert throw.
            var formula = CreateFormula(expression, out var requireJsonEscape);

            var formulaString = formula.ToString();
            var result = _doc.Evaluate(formulaString);
            var fixedResult = requireJsonEscape
                ? new IxroRaFieldValue(EscapeRemainingJsonChars(result.DisplayValue))
                : result;
            return JsonConvert.DeserializeObject<T>((string)fixedResult);
        }

        /// <summary>
        /// When no escaping is required, the document's result is returned unchanged.
        /// </summary>
        public IxroRaFieldValue EvaluateExpression(Expression<IxroRaFormula> expression)
        {
            var formula = CreateFormula(expression, out var requireJsonEscape);

            var formulaString = formula.ToString();
            var result = _doc.Evaluate(formulaString);
            return requireJsonEscape
                ? new IxroRaFieldValue(EscapeRemainingJsonChars(result.DisplayValue))
                : result;
        }

        /// <summary>
        /// Evaluate the given formula and deserialize its json result to T, throwing an exception
        /// if the parser is unable to parse it.
        /// </summary>
        public T EvaluateJsonExpression<T>(Expression<IxroRaFormula> expression)
        {
            // Same flow as the class-constrained overload, but for a plain formula and any T.
            var formula = CreateFormula(expression, out var requireJsonEscape);

            var formulaString = formula.ToString();
            var result = _doc.Evaluate(formulaString);
            var fixedResult = requireJsonEscape
                ? new IxroRaFieldValue(EscapeRemainingJsonChars(result.DisplayValue))
                : result;
            return JsonConvert.DeserializeObject<T>((string)fixedResult);
        }

        /// <summary>
        /// Backslash, quote, newline, carriage return and tab, the characters that are split into
        /// QvJsonCharsToEscape.
        /// </summary>
        protected static readonly char[] QvUnsupportedJsonChars = new[]
        {
            '\\', '"', '\n', '\r', '\t',
        };

        /// <summary>
        /// Both arrays are filled once in the static constructor and never reassigned.
        /// </summary>
        private static readonly JsonCharMap[] QvJsonCharsToEscape;
        private static readonly JsonCharMap[] JsonCharsToEscape;

        /// <summary>
        /// Shared engine for the public BuildEvaluator overloads. The expression is normalized and
        /// compiled once, here at build time. getExecutor receives the compiled delegate and
        /// returns a factory, which takes the evaluate callback that turns a produced Dual into a
        /// result.
        /// </summary>
        private TEvaluator BuildEvaluator<TFormula, TEvaluator, TEvaluatorResult>(Expression<TFormula> jsonEvaluator,
            Func<TFormula, Func<Func<Dual, TEvaluatorResult>, TEvaluator>> getExecutor)
        {
            var normalizedEvaluator = ExpressionRewriter.Normalize(jsonEvaluator);
            var compiledFormula = ExpressionRewriter.Compile(normalizedEvaluator);
            // A formula whose only parameter is a context cannot vary between calls. So the text
            // and escape flag are captured on the first call and reused, while the document is
            // still asked to evaluate on every call.
            if (normalizedEvaluator.Parameters.Count == 1 &&
                normalizedEvaluator.Parameters[0].Type.IsAssignableTo<IContext>() &&
                normalizedEvaluator.Body.Type.IsAssignableTo<Dual>())
            {
                // Single parameter expecting a context as the parameter
                string expressionToEvaluate = null;
                var requireJsonEscape = false;
                return getExecutor(compiledFormula)(dual =>
                {
                    if (expressionToEvaluate == null)
                    {
                        requireJsonEscape = GetRequireJsonEscape(dual);
                        expressionToEvaluate = dual.ToString();
                    }
                    var result = _doc.Evaluate(expressionToEvaluate);
                    // Without escaping, the raw value is converted with Convert.ChangeType; for
                    // example a double 3.0 requested as int yields 3. A value that cannot be
                    // converted throws.
                    if (!requireJsonEscape) return (TEvaluatorResult)Convert.ChangeType(result.Value, typeof(TEvaluatorResult));
                    var fixedResult = new IxroRaFieldValue(EscapeRemainingJsonChars(result.DisplayValue));
                    // With escaping, the display value is escaped and deserialized as JSON into
                    // the result type.
                    return JsonConvert.DeserializeObject<TEvaluatorResult>((string)fixedResult);
                });
            }
            // In the typical case, we just return a value of TEvaluatorResult, which we actually return as T since
            // it will be deserialized from a json string.
            return getExecutor(compiledFormula)(dual =>
            {
                // With caller arguments the formula may differ per call, so the flag and text are
                // recomputed each time.
                var requireJsonEscape = GetRequireJsonEscape(dual);

                var formulaString = dual.ToString();
                var result = _doc.Evaluate(formulaString);
                if (!requireJsonEscape) return (TEvaluatorResult)Convert.ChangeType(result.Value, typeof(TEvaluatorResult));
                var fixedResult = new IxroRaFieldValue(EscapeRemainingJsonChars(result.DisplayValue));
                return JsonConvert.DeserializeObject<TEvaluatorResult>((string)fixedResult);
            });
        }

        /// <summary>
        /// Create an evaluator that can be called multiple times to evaluate arbitrary expressions.
        /// </summary>
        public Func<TResult> BuildEvaluator<TResult>(Expression<Func<IContext, Dual>> jsonEvaluator)
        {
            // Each call creates a fresh Context and reruns the compiled reducer. An unchanged
            // Func<IContext, Dual> has one IContext parameter, so this overload takes the caching
            // branch.
            return BuildEvaluator<Func<IContext, Dual>, Func<TResult>, TResult>(jsonEvaluator, reducer => evaluate => () =>
            {
                var resultExpression = reducer(new Context(_doc));
                return evaluate(resultExpression);
            });
        }

        /// <summary>
        /// Create an evaluator that can be called multiple times to evaluate arbitrary expressions.
        /// </summary>
        public Func<T, TResult> BuildEvaluator<T, TResult>(Expression<Func<IContext, T, Dual>> jsonEvaluator)
        {
            // Two parameters after normalization mean the per-call branch, so the argument can
            // change the produced text.
            return BuildEvaluator<Func<IContext, T, Dual>, Func<T, TResult>, TResult>(jsonEvaluator, reducer => evaluate => param =>
            {
                var resultExpression = reducer(new Context(_doc), param);
                return evaluate(resultExpression);
            });
        }

        /// <summary>
        /// Create an evaluator that can be called multiple times to evaluate arbitrary expressions.
        /// </summary>
        public Func<T1, T2, TResult> BuildEvaluator<T1, T2, TResult>(Expression<Func<IContext, T1, T2, Dual>> jsonEvaluator)
            => BuildEvaluator<Func<IContext, T1, T2, Dual>, Func<T1, T2, TResult>, TResult>(jsonEvaluator,
                reducer => evaluate => (t1, t2) =>
                {
                    // Both arguments are passed after a fresh Context; text is rebuilt on every
                    // call.
                    var resultExpression = reducer(new Context(_doc), t1, t2);
                    return evaluate(resultExpression);
                });
    }
}
