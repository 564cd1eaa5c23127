/*
 * Builds function-call nodes for an expression language rather than computing values. The nested
 * Context exposes methods such as Sum, Count, Aggr, If and Now, and each one returns a
 * RuntimeFuncDual that records a function name and its arguments. Shorter overloads fill in a
 * default set analysis, count modifier or total, then forward to the fullest overload. Fields are
 * named by string, and the Context resolves those names through its document when it has one.
 * Several functions reject an argument whose RequireJsonEscape flag is set, while Only, Aggr and
 * If carry that flag into their result.
 */
namespace Engine.Navigator.SolriRex.Expressions {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;

    using Engine.Navigator.SolriRex;

    using Garvovex;

    public partial class GarvovexExpressions<TGarvovexExpressionContext, TGarvovexSetAnalysis, TGarvovexDocument, TGarvovexField, TGarvovexVariable, TGarvovexHelper>
        : GarvovexExpressions, IGarvovexExpressions<TGarvovexExpressionContext>
        where TGarvovexExpressionContext : GarvovexExpressions<TGarvovexExpressionContext, TGarvovexSetAnalysis, TGarvovexDocument, TGarvovexField, TGarvovexVariable, TGarvovexHelper>
        where TGarvovexSetAnalysis : class, IGarvovexSetAnalysis<TGarvovexSetAnalysis>
        where TGarvovexDocument : class, IGarvovexDocument<TGarvovexExpressionContext, TGarvovexDocument, TGarvovexField> where TGarvovexField : class, IGarvovexField<TGarvovexExpressionContext, TGarvovexDocument, TGarvovexField>
        where TGarvovexVariable : class, IGarvovexVariable
        where TGarvovexHelper : GarvovexHelper<TGarvovexHelper>, new() {

        /// <summary>
        /// Folds over JsonCharsToEscape in order, replacing every DotNetChar with its
        /// JsonCharString. Each step works on the output of the step before, so a later replacement
        /// also sees text inserted by an earlier one.
        /// </summary>
        private static string EscapeRemainingJsonChars(string text)
            => JsonCharsToEscape.Aggregate(text, (replaced, c) => replaced.Replace(c.DotNetChar, c.JsonCharString));

        /// <summary>
        /// Hands the expression to ExpressionRewriter.StaticNormalize and returns that call's
        /// result as a T.
        /// </summary>
        public static T StaticCompile<T>(Expression<T> expression)
            => ExpressionRewriter.StaticNormalize(expression);

        private partial class Context : IContext, ISystemFields {

            /// <summary>
            /// May be null. When it is, field names are not looked up in a document.
            /// </summary>
            private readonly TGarvovexDocument _document;

            public Context(TGarvovexDocument document) {
                _document = document;
                // The string indexer resolves a name through the document to that field's
                // PartialIxroRaObjectId. With no document, the name itself is used. The field
                // indexer reads the id directly from the field.
                _fields = new IndexerReadOnlyProperty<string, TGarvovexField, Field>(fieldName => new Field(_document != null ? _document.GetField(fieldName).PartialIxroRaObjectId : fieldName), field => new Field(field.PartialIxroRaObjectId));
            }

            public IndexerReadOnlyProperty<string, TGarvovexField, Field> Fields { get { return _fields; } }

            /// <summary>
            /// This and the next member are explicit interface implementations, so they are reached
            /// only through SystemFields. Each access creates a new SystemField.
            /// </summary>
            Field ISystemFields.Field { get { return new SystemField("$Field"); } }
            Field ISystemFields.Fields { get { return new SystemField("$Fields"); } }
            public ISystemFields SystemFields { get { return this; } }

            /// <summary>
            /// Same as the two-argument overload with requireJsonEscape set to false.
            /// </summary>
            public Dual ExternalFormula(string expr)
                => ExternalFormula(expr, false);

            public Dual ExternalFormula(string expr, bool requireJsonEscape)
                => RuntimeMathDual.GenericExpression(expr, requireJsonEscape);

            #region Functions

            public Dual Now()
                => new RuntimeFuncDual("Now");

            public Dual Now(int timerMode)
                => new RuntimeFuncDual("Now", timerMode);

            /// <summary>
            /// Throws if the argument needs JSON escaping, because this function cannot take such
            /// an argument. Sum, DoubleToBase2Format and the condition of If apply the same check.
            /// </summary>
            public Dual Year(Dual expression) {
                if (GetRequireJsonEscape(expression))
                    throw ExceptionManager.JsonObjectExpressionNotSupportedInFunction(MethodInfo.GetCurrentMethod());
                return new RuntimeFuncDual("Year", expression);
            }

            /// <summary>
            /// default(TGarvovexSetAnalysis) is null because the type is constrained to a class, so
            /// the node is built with no set analysis.
            /// </summary>
            public Dual Sum(Dual expr)
                => Sum(default(TGarvovexSetAnalysis), expr);

            public Dual Sum(TGarvovexSetAnalysis setAnalysis, Dual expr) {
                if (GetRequireJsonEscape(expr))
                    throw ExceptionManager.JsonObjectExpressionNotSupportedInFunction(MethodInfo.GetCurrentMethod());
                return new RuntimeFuncDual("Sum", setAnalysis, expr);
            }

            public Dual Only(Dual expr)
                => Only(default(TGarvovexSetAnalysis), expr);

            /// <summary>
            /// Unlike Sum, this does not reject a JSON-escaped argument. It copies the argument's
            /// RequireJsonEscape flag onto the result.
            /// </summary>
            public Dual Only(TGarvovexSetAnalysis setAnalysis, Dual expr)
                => new RuntimeFuncDual("Only", ((GarvovexExpressionsBase.IDual)expr).RequireJsonEscape, setAnalysis, expr);

            /// <summary>
            /// The aggregated expression always comes first and is followed by the dimensions, and
            /// the flag is taken from the expression alone. For example, Aggr(e, a, b) yields the
            /// arguments e, a, b.
            /// </summary>
            private Dual Aggr(TGarvovexSetAnalysis setAnalysis, Dual expr, IEnumerable<Field> dimensions)
                => new RuntimeFuncDual("Aggr", ((GarvovexExpressionsBase.IDual)expr).RequireJsonEscape, setAnalysis, new[] { expr }.Concat(dimensions.NotNull()));

            public Dual Aggr(Dual expr, Field dim, IEnumerable<Field> dimensions)
                => Aggr(default(TGarvovexSetAnalysis), expr, new[] { dim }.Concat(dimensions.NotNull()));

            /// <summary>
            /// Puts the single required dimension ahead of the optional ones, so at least one
            /// dimension is always passed.
            /// </summary>
            public Dual Aggr(Dual expr, Field dim, params Field[] dimensions)
                => Aggr(default(TGarvovexSetAnalysis), expr, new[] { dim }.Concat(dimensions.NotNull()));

            public Dual Aggr(Dual expr, IEnumerable<Field> dimensions)
                => Aggr(default(TGarvovexSetAnalysis), expr, dimensions);

            public Dual Aggr(TGarvovexSetAnalysis setAnalysis, Dual expr, Field dim, params Field[] dimensions)
                => Aggr(setAnalysis, expr, new[] { dim }.Concat(dimensions.NotNull()));

            public Dual Count(Dual expr)
                => Count(default(TGarvovexSetAnalysis), default(CountModifier?), default(TotalModifier), expr);

            public Dual Count(CountModifier? modifier, Dual expr)
                => Count(default(TGarvovexSetAnalysis), modifier, default(TotalModifier), expr);

            public Dual Count(TGarvovexSetAnalysis setAnalysis, Dual expr)
                => Count(setAnalysis, default(CountModifier?), default(TotalModifier), expr);

            public Dual Count(TGarvovexSetAnalysis setAnalysis, CountModifier? modifiers, Dual expr)
                => Count(setAnalysis, modifiers, default(TotalModifier), expr);

            /// <summary>
            /// Every other Count overload ends here.
            /// </summary>
            public Dual Count(TGarvovexSetAnalysis setAnalysis, CountModifier? modifiers, TotalModifier total, Dual expr) {
                // Turns the flags into text. Distinct|All gives "DISTINCT ALL " and Trim makes it
                // "DISTINCT ALL". Distinct alone gives "DISTINCT". A null modifier, or one with
                // neither flag set, gives "".
                string modifier = modifiers.HasValue
                    ? ((modifiers.Value.HasFlag(CountModifier.Distinct) ? "DISTINCT " : "")
                    + (modifiers.Value.HasFlag(CountModifier.All) ? "ALL " : ""))
                    : "";
                return new RuntimeFuncDual("Count", setAnalysis, modifier.Trim(), total, expr);
            }


            /// <summary>
            /// Converts the given expression DOUBLE to Base2 Format which is a string.
            /// </summary>
            /// <param name="expr">The expression for the DOUBLE property to convert in Base2 Format.</param>
            /// <returns>
            /// <see cref="FuncDual"/> => <see cref="string"/>.
            /// </returns>
            public FuncDual DoubleToBase2Format(Dual expr) {
                if (GetRequireJsonEscape(expr))
                    throw ExceptionManager.JsonObjectExpressionNotSupportedInFunction(MethodInfo.GetCurrentMethod());
                // Builds the call by assembling the formula text through the lambda's s rather
                // than by naming a function. It wraps chr around arithmetic on expr that includes
                // two floor terms, and each floor term uses Aggregation.NO_AGGR.ArgName as the
                // inner call. The false argument marks the result as not needing JSON escaping.
                return new RuntimeFuncDual(
                    s => s.CallFunction("chr", s.Func(() => s.Parenthesis(s.Append(expr, " + 48"))).Append(s.Func(() => "+"), s.Func(() => s.Parenthesis("floor(3 * " + Aggregation.NO_AGGR.ArgName + "(") + s.Append(expr, "/65536))"))).Append(s.Func(() => "-"), s.Func(() => s.Parenthesis("floor(2 * " + Aggregation.NO_AGGR.ArgName + "(") + s.Append(expr, "/65536)*32768)"))) + " + 48"),
                    false);
            }


            #endregion

            /// <summary>
            /// Wraps the given fields so they can be passed as the total argument of Count.
            /// </summary>
            public TotalModifier Total(params Field[] fields)
                => new RuntimeTotalModifier(fields);

            public FuncDual If(Dual condition, Dual then)
                => If(condition, then, null);

            public FuncDual If(Dual condition, Dual then, Dual @else) {
                if (GetRequireJsonEscape(condition))
                    throw ExceptionManager.JsonObjectExpressionNotSupportedInFunction(MethodInfo.GetCurrentMethod(), "condition");
                // A null or NullValue else branch produces the two-argument If. The result needs
                // JSON escaping if either branch does. Only the condition is rejected when it
                // needs escaping.
                return ReferenceEquals(@else, null) || ReferenceEquals(@else, NullValue)
                           ? new RuntimeFuncDual("If", GetRequireJsonEscape(then), condition, then)
                           : new RuntimeFuncDual("If", GetRequireJsonEscape(then) || GetRequireJsonEscape(@else), condition, then, @else);
            }

            private static readonly Func<Context, Dual, Dual> EscapeValidJsonCharsFormula;

            private static readonly Func<Context, Dual, string, Dual> ToJsonFormula;

            private static readonly Func<Context, Dual, bool, string, Dual, Dual> ToJsonWithAddionalInfo;

            /// <summary>
            /// Created once in the constructor and returned by Fields, so every lookup uses the
            /// document captured at construction.
            /// </summary>
            private readonly IndexerReadOnlyProperty<string, TGarvovexField, Field> _fields;

        }
    }
}
