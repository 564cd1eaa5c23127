/*
 * Builds script function calls as Dual values and rewrites LINQ expression trees over Dual before
 * compiling them. Most Context methods wrap their arguments in a RuntimeFuncDual named after the
 * script function, and reject any argument for which GetRequireJsonEscape reports true.
 * DollarExpansion instead writes dollar-expansion text directly through a writer callback.
 * ExpressionRewriter is a caching compiler whose instances all share one lazily created
 * Repository. Normalize builds a fresh rewriter for each call, StaticNormalize normalizes and then
 * compiles, and VisitUnary collapses chains of Convert nodes toward the expected Dual type.
 */
using System;
using System.Globalization;
using Type = System.Type;
using System.Text;
using NodaTime;
using System.Linq;
using System.Linq.Expressions;

namespace Engine.Navigator.SolriRex.Expressions
{
    public partial class GarvovexExpressions<TGarvovexExpressionContext, TGarvovexSetAnalysis, TGarvovexDocument, TGarvovexField, TGarvovexVariable, TGarvovexHelper> : 
        GarvovexExpressions, 
        IGarvovexExpressions<TGarvovexExpressionContext>
        where TGarvovexExpressionContext : GarvovexExpressions<TGarvovexExpressionContext, TGarvovexSetAnalysis, TGarvovexDocument, TGarvovexField, TGarvovexVariable, TGarvovexHelper>
        where TGarvovexSetAnalysis : class, IGarvovexSetAnalysis<TGarvovexSetAnalysis>
        where TGarvovexDocument : class, IGarvovexDocument<TGarvovexExpressionContext, TGarvovexDocument, TGarvovexField>
        where TGarvovexField : class, IGarvovexField<TGarvovexExpressionContext, TGarvovexDocument, TGarvovexField>
        where TGarvovexVariable : class, IGarvovexVariable
        where TGarvovexHelper : GarvovexHelper<TGarvovexHelper>, new()
    {
        private partial class Context :
            IContext,
            ISystemFields
        {
            public Dual Left(Dual s, Dual n)
            {
                // Both arguments are checked before any node is built, so a JSON-escaped operand
                // throws here and the exception names the offending parameter.
                if (GetRequireJsonEscape(s))
                    throw ExceptionManager.JsonObjectExpressionNotSupportedInFunction(System.Reflection.MethodInfo.GetCurrentMethod(), nameof(s));
                if (GetRequireJsonEscape(n))
                    throw ExceptionManager.JsonObjectExpressionNotSupportedInFunction(System.Reflection.MethodInfo.GetCurrentMethod(), nameof(n));
                return new RuntimeFuncDual("Left", s, n).AsString();
            }

            public Dual RowNo()
            {
                return new RuntimeFuncDual("RowNo");
            }

            public Dual FieldIndex(Field fieldName, Dual value)
            {
                if (GetRequireJsonEscape(value))
                    throw ExceptionManager.JsonObjectExpressionNotSupportedInFunction(System.Reflection.MethodInfo.GetCurrentMethod(), nameof(value));
                // The field reaches the script as its quoted name, a string literal, rather than
                // as the field's value; only the second argument is checked for JSON escaping.
                return new RuntimeFuncDual("FieldIndex", GarvovexHelper.QuoteString(fieldName.FieldName), value);
            }

            public Dual Lower(Dual text)
            {
                // Unlike its neighbours, Lower does not reject a JSON-escaped argument. The escape
                // flag is passed to the RuntimeFuncDual constructor along with the text.
                return new RuntimeFuncDual("Lower", GetRequireJsonEscape(text), text);
            }

            public Dual Fabs(Dual x)
            {
                if (GetRequireJsonEscape(x))
                    throw ExceptionManager.JsonObjectExpressionNotSupportedInFunction(System.Reflection.MethodInfo.GetCurrentMethod(), nameof(x));
                // The emitted function name is lowercase and is written exactly as given here.
                return new RuntimeFuncDual("fabs", x);
            }

            public Dual Bool(bool b)
            {
                return new Const<bool>(b);
            }

            public Dual DollarExpansion(Dual expr)
            {
                // The shorter overloads chain down with defaults: first a non-resilient expansion,
                // then no default value, which the resilient form renders as the literal 'Null()'.
                return this.DollarExpansion(expr, false);
            }

            public Dual DollarExpansion(Dual expr, bool errorResilient)
            {
                return this.DollarExpansion(expr, errorResilient, null);
            }

            public Dual DollarExpansion(Dual expr, bool errorResilient, Dual defaultValue)
            {
                if (GetRequireJsonEscape(expr))
                    throw ExceptionManager.JsonObjectExpressionNotSupportedInFunction(System.Reflection.MethodInfo.GetCurrentMethod(), nameof(expr));
                // The expression is converted to text and quoted only when the writer callback
                // runs, not when this method is called. The pairs handed to QuoteString link each
                // parenthesis with its character code.
                if (!errorResilient)
                {
                    return new RuntimeFuncDual(writer =>
                    {
                        var dualExpression = GarvovexHelper.QuoteString(expr.ToString(),
                            new[] { Tuple.Create(')', 41), Tuple.Create('(', 40) });
                        // The non-resilient form emits only $( = quoted expression ), with no
                        // guard around it.
                        return writer.Append("$(=").Append(dualExpression.ToString()).Append(")");
                    }, false);
                }
                else
                {
                    return new RuntimeFuncDual(writer =>
                    {
                        var dualExpression = GarvovexHelper.QuoteString(expr.ToString(),
                            new[] { Tuple.Create(')', 41), Tuple.Create('(', 40) });
                        // A null defaultValue is detected with ReferenceEquals, which bypasses any
                        // equality operators Dual defines, and falls back to the text 'Null()'.
                        var fallbackText=!ReferenceEquals(defaultValue, null) ? GarvovexHelper.QuoteString(defaultValue.ToString(),
                                new[] { Tuple.Create(')', 41), Tuple.Create('(', 40) }) : new StringBuilder("'Null()'");
                        // The template places the expression, {0}, twice: once inside a probe and
                        // once as the value Pick can return. The probe prefixes the expansion with
                        // '_' and doubles single quotes via chr(39) so the result stays a valid
                        // literal. If its first character is then '_', If yields 2 and Pick
                        // returns {0}; otherwise it yields 1 and Pick returns the fallback {1}.
                        // Example: an expression expanding to abc gives '_abc', whose first
                        // character is '_', so the expression itself is used.
                        return writer.AppendFormat(CultureInfo.InvariantCulture,
                                "(\n$(=Pick(If(Mid('$(=Replace('_'&(\n$(={0})\n/**/),chr(39),chr(39)&chr(39))) ',1,1)<>'_',1,2),{1},{0}))\n/**/)", 
                                dualExpression, fallbackText);
                    }, false);
                }
            }

            /// <summary>
            /// Composes two transforms so that replaced runs first and its result is fed to
            /// replacer, with both receiving the same context.
            /// </summary>
            private static Func<Context, Dual, Dual> Combine(Func<Context, Dual, Dual> replaced, Func<Context, Dual, Dual> replacer)
            {
                return (ctx, dual) => replacer(ctx, replaced(ctx, dual));
            }
        }

        private sealed partial class ExpressionRewriter : ExpressionCachingCompiler
        {
            /// <summary>
            /// These lookups run once per closed generic type, because static fields of a nested
            /// class in a generic type are not shared between type arguments.
            /// </summary>
            private static readonly System.Reflection.MethodInfo DualOpTrue =
                typeof(Dual).GetMethod("op_True", new Type[]{typeof(Dual)});

            private static readonly System.Reflection.MethodInfo DualOpFalse =
                typeof(Dual).GetMethod("op_False", new Type[]{typeof(Dual)});

            private static readonly System.Reflection.MethodInfo DualIsMethodInfo =
                typeof(IDual).GetMethod(nameof(IDual.Is), new Type[]{typeof(bool)});

            private static readonly System.Reflection.MethodInfo RuntimeLogicalEvaluateInfo =
                typeof(RuntimeLogical).GetMethod(nameof(RuntimeLogical.Evaluate), new Type[]{typeof(Dual), typeof(System.Linq.Expressions.ExpressionType), typeof(Dual)});

            private static Repository _localRepository;

            public static Repository LocalRepository
            {
                get
                {
                    // EnsureInitialized may run the factory more than once under a race, but only
                    // one Repository is stored and returned, so every rewriter sees the same
                    // instance.
                    return System.Threading.LazyInitializer.EnsureInitialized(ref ExpressionRewriter._localRepository, () => new Repository());
                }
            }

            public static System.Linq.Expressions.Expression<T> Normalize<T>(System.Linq.Expressions.Expression<T> expression)
            {
                return ExpressionRewriter.NormalizeContext<T>(null, expression);
            }

            public static System.Linq.Expressions.Expression<T> NormalizeContext<T>(Context context, System.Linq.Expressions.Expression<T> expression)
            {
                // A new rewriter is made for every call. The cast makes the call resolve against
                // ExpressionCachingCompiler's members rather than this class's static Normalize.
                return ((ExpressionCachingCompiler)new ExpressionRewriter()).Normalize(expression);
            }

            public static T Compile<T>(System.Linq.Expressions.Expression<T> expression)
            {
                return ExpressionCachingCompiler.Compile(expression);
            }

            public static T StaticNormalize<T>(System.Linq.Expressions.Expression<T> expression)
            {
                // Normalization runs before compilation, so the delegate returned is built from
                // the rewritten tree.
                System.Linq.Expressions.Expression<T> normalizedExpression =
                    ExpressionRewriter.Normalize<T>(expression);
                return ExpressionRewriter.Compile<T>(normalizedExpression);
            }

            private ExpressionRewriter()
                : base(ExpressionRewriter.LocalRepository)
            {
            }

            protected override ExpressionCachingCompiler New()
            {
                // Instances produced by this factory share LocalRepository through the private
                // constructor, just like those made by NormalizeContext.
                return new ExpressionRewriter();
            }

            protected override System.Linq.Expressions.Expression VisitUnary(System.Type expectedReturnType,
                UnaryExpression unaryExpression)
            {
                // Only conversions whose expected result is a Dual are collapsed here; every other
                // node, and every non-Dual target, falls through to the base visitor.
                if (expectedReturnType.IsAssignableTo<Dual>())
                {
                    switch (unaryExpression.NodeType)
                    {
                        case System.Linq.Expressions.ExpressionType.Convert:
                            { 

                        // The operand is visited against the expected type, so a rewritten operand
                        // that already yields that type replaces the whole Convert.
                        var singularExpression = this.InnerVisit(expectedReturnType, unaryExpression.Operand);

                        if (singularExpression.Type == expectedReturnType)
                            return singularExpression;
                        else
                        {
                            // If visiting left the operand untouched, the original node is kept
                            // rather than rebuilt. Otherwise a new Convert to the original node's
                            // type wraps the rewritten operand.
                            if (!(singularExpression != unaryExpression.Operand))
                                singularExpression = unaryExpression;
                            else
                                singularExpression = System.Linq.Expressions.Expression.MakeUnary(unaryExpression.NodeType,
                                    singularExpression,
                                    unaryExpression.Type);
                        }
                        // The lambda yields the operand as a one-element sequence only when it is
                        // itself a Convert, and null otherwise. This gathers the nested
                        // conversions beneath this node.
                        var uexpr = singularExpression as UnaryExpression;

                        // find multiple nested convert expressions
                        var convert = uexpr.Y(sub =>
                            sub.Operand.NodeType == System.Linq.Expressions.ExpressionType.Convert ?
                                (sub.Operand as UnaryExpression).ToEnumerable() :
                                null);

                        // reduce those to one single convert
                        var lastConversion = convert.LastOrDefault(n => n.Type == expectedReturnType);
                        // If none of the nested conversions already produces the expected type,
                        // the outer node is returned as is when its type matches, or else wrapped
                        // in one explicit Convert. For example, Convert(Convert(d, Dual), object)
                        // with Dual expected returns the inner Dual conversion and drops the outer
                        // one.
                        if (lastConversion == null)
                        {
                            if (singularExpression.Type == expectedReturnType)
                                return singularExpression;
                            else
                                return System.Linq.Expressions.Expression.Convert(singularExpression,
                                expectedReturnType);
                        }
                        else
                        {
                            if (lastConversion.Type == expectedReturnType)
                                return lastConversion;
                            else
                                return System.Linq.Expressions.Expression.Convert(lastConversion,
                                expectedReturnType);
                        }
                            }
                    }
                }
                // The base result may or may not be a UnaryExpression; in both cases it is
                // returned unchanged.
                var singular = base.VisitUnary(expectedReturnType, unaryExpression);
                var unaryRet = singular as UnaryExpression;
                if (ReferenceEquals(null, unaryRet))
                    return singular;
                else
                    return unaryRet;
            }
        }
    }
}
