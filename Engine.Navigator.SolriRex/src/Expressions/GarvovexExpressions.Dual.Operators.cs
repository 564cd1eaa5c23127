/*
 * Defines expression nodes that print themselves as formula text and, for constants and
 * comparisons, yield typed values. Printing always enters through Dual.AppendTo, which decides
 * whether to bracket the node from its own and its parent's precedence, reuses earlier output when
 * it can, and otherwise calls the node's UncachedAppendTo. Binary and unary nodes then call
 * AppendTo on their operands, passing their own precedence down so that each child decides its own
 * brackets. The factory methods on RuntimeLogical and RuntimeMathDual replace null operands with
 * NullValue, so printing never meets a missing operand that was meant to be there.
 */
using System;
using System.Linq.Expressions;
using Garvovex.Printing;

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
        #region TypesDefinition
        public abstract partial class Dual : GarvovexExpressionsBase, GarvovexExpressionsBase.IDual, SolriRexBase.IAppendableToLimitedExpressionWriter, DualJsonConverter.IJsonDual
        {
            /// <summary>
            /// Renders this node into writer, bracketed when the parent binds looser than this
            /// node. Text is cached across calls: the first call renders fresh and records only
            /// where it landed in the writer, the second turns that span into a string, and later
            /// calls append the string directly.
            /// </summary>
            private SolriRexBase.LimitedExpressionWriter AppendTo(SolriRexBase.LimitedExpressionWriter writer, DualPrecedence parentPrecedence)
            {
                // Lower precedence values bind looser here. A node at the same level as its parent
                // is printed bare, and only a strictly smaller parent value adds brackets.
                var mustUseParenthesis = parentPrecedence < Precedence;
                // A Const-level node (a literal or a function call) is not expected to need
                // brackets, so reaching this case throws instead of printing.
                if (mustUseParenthesis && Precedence == DualPrecedence.Const)
                    throw new InvalidOperationException();

                if (mustUseParenthesis)
                    writer.Append("(");

                // The span is turned into a string on the second render, not the first, so a node
                // printed only once never allocates its own string.
                if (_cachedText != null)
                    writer.Append(_cachedText);
                else if (_cachedSpan != null)
                {
                    // Reads back the characters written during the first render, using the start
                    // offset and length recorded then. This assumes that writer still holds those
                    // characters unchanged.
                    _cachedText = _cachedSpan.Item1.ToString(_cachedSpan.Item2, _cachedSpan.Item3);
                    // Dropping the span after copying it ensures the later renders take the
                    // _cachedText branch.
                    _cachedSpan = null;
                    writer.Append(_cachedText);
                }
                else
                {
                    // Remembers where this node's output starts, so its length can be measured
                    // after rendering.
                    var length = writer.Length;
                    var resultWriter = UncachedAppendTo(writer);
                    // A span is only meaningful in the same writer. If UncachedAppendTo handed
                    // back a different instance, nothing is cached, and the next call renders
                    // fresh again.
                    if (resultWriter == writer)
                        _cachedSpan = Tuple.Create(writer, length, writer.Length - length);
                }

                return mustUseParenthesis ? writer.Append(")") : writer;
            }

            SolriRexBase.LimitedExpressionWriter IDual.AppendTo(SolriRexBase.LimitedExpressionWriter writer, DualPrecedence parentPrecedence)
            {
                return AppendTo(writer, parentPrecedence);
            }

            public override string ToString()
            {
                // Unknown is passed as the parent precedence, and no node is expected to be
                // bracketed at the top level.
                return AppendTo(new SolriRexBase.LimitedExpressionWriter(), DualPrecedence.Unknown).ToString();
            }

            SolriRexBase.LimitedExpressionWriter SolriRexBase.IAppendableToLimitedExpressionWriter.AppendTo(SolriRexBase.LimitedExpressionWriter writer)
            {
                return AppendTo(writer, DualPrecedence.Unknown);
            }

            private SolriRexBase.LimitedExpressionWriter AppendJsonEscapedExpression(SolriRexBase.LimitedExpressionWriter sb)
            {
                // Renders into a fresh writer at ParameterOrExternalFormula precedence, so the
                // node is bracketed as a parameter would require. The whole text is then escaped
                // before it is added to sb.
                return sb.Append(GarvovexHelper.GetSpecialJsonEscapeExpression(
                    AppendTo(new SolriRexBase.LimitedExpressionWriter(), DualPrecedence.ParameterOrExternalFormula).ToString()));
            }
        }

        public abstract class Value<T> : Dual
        {
            /// <summary>
            /// Every typed value node starts with requireJsonEscape set to false.
            /// </summary>
            protected Value(DualPrecedence precedence)
                : base(precedence, false)
            {
            }
        }

        private partial class Const<T> : Value<T>
        {
            private readonly T _const;

            public Const(T @const)
                : base(DualPrecedence.Const)
            {
                _const = @const;
            }

            /// <summary>
            /// Booleans are turned into numbers, with true as -1.0 and false as 0.0. Strings and
            /// every other type are returned unchanged.
            /// </summary>
            private object NormalizedConst
            {
                get
                {
                    if (_const is string constAsString)
                        return constAsString;
                    var constAsNullableBool = (object)_const as bool?;
                    if (constAsNullableBool.HasValue)
                        return constAsNullableBool.Value ? -1.0 : 0.0;

                    return _const;
                }
            }

            /// <summary>
            /// When the caller asks for a type that bool? cannot be assigned to, the normalized
            /// constant is cast directly. For example, Const&lt;bool&gt;(true) read as double gives
            /// -1.0.
            /// </summary>
            protected override TResult GetObject<TResult>()
            {
                if (typeof(TResult).IsAssignableTo<bool?>() == false)
                    return (TResult)NormalizedConst;

                // For a boolean request, only a double constant converts: any nonzero value is
                // true, so -1.0 and 2.5 both give true and 0.0 gives false.
                if (NormalizedConst is double constAsNullableBool)
                    return (TResult)(object)(constAsNullableBool != 0.0);

                // A constant that is not a double, such as a string or an int, gives null when
                // read as a boolean.
                return (TResult)(object)null;
            }
        }

        private sealed partial class RuntimeLogical : Dual
        {
            private readonly IDual _x;
            private readonly IDual _y;
            private readonly ExpressionType _operator;
            private readonly Func<bool> _lambda;

            public static RuntimeLogical Evaluate(Dual x, ExpressionType @operator, Dual y)
            {
                // Null operands become NullValue here, so UncachedAppendTo can call AppendTo on
                // both sides without null checks.
                return new RuntimeLogical(x ?? NullValue, y ?? NullValue, @operator);
            }

            /// <summary>
            /// Maps an operator to its printing level: comparisons bind tighter than and, which
            /// binds tighter than or and xor. Any other operator throws, so only these nine
            /// operators can build a node.
            /// </summary>
            private static DualPrecedence GetPrecedenceByExpressionType(ExpressionType expressionType)
            {
                switch (expressionType)
                {
                    case ExpressionType.Equal:
                    case ExpressionType.NotEqual:
                    case ExpressionType.GreaterThan:
                    case ExpressionType.GreaterThanOrEqual:
                    case ExpressionType.LessThan:
                    case ExpressionType.LessThanOrEqual:
                        return DualPrecedence.BitwiseAndOrXor;

                    case ExpressionType.AndAlso:
                        return DualPrecedence.And;

                    case ExpressionType.OrElse:
                    case ExpressionType.ExclusiveOr:
                        return DualPrecedence.OrXor;

                    default:
                        throw new ArgumentOutOfRangeException("operator", expressionType, null);
                }
            }

            /// <summary>
            /// An ArgumentException raised while the lambda runs is taken as a false result:
            /// Is(false) returns true and Is(true) returns false.
            /// </summary>
            protected override bool Is(bool value)
            {
                try
                {
                    return _lambda() == value;
                }
                catch (ArgumentException)
                {
                    return value == false;
                }
            }

            protected override SolriRexBase.LimitedExpressionWriter UncachedAppendTo(SolriRexBase.LimitedExpressionWriter writer)
            {
                // Both operands are rendered at this node's own precedence, so operands at the
                // same level are printed without brackets and looser ones are bracketed.
                var result = _x.AppendTo(writer, Precedence);

                string operatorString;
                switch (_operator)
                {
                    case ExpressionType.Equal:
                        operatorString = "=";
                        break;
                    case ExpressionType.NotEqual:
                        operatorString = "<>";
                        break;
                    case ExpressionType.GreaterThanOrEqual:
                        operatorString = ">=";
                        break;
                    case ExpressionType.GreaterThan:
                        operatorString = ">";
                        break;
                    case ExpressionType.LessThanOrEqual:
                        operatorString = "<=";
                        break;
                    case ExpressionType.LessThan:
                        operatorString = "<";
                        break;
                    case ExpressionType.OrElse:
                        // Word operators carry their own surrounding spaces, while symbol
                        // operators are written directly against their operands.
                        operatorString = " or ";
                        break;
                    case ExpressionType.AndAlso:
                        operatorString = " and ";
                        break;
                    case ExpressionType.ExclusiveOr:
                        operatorString = " xor ";
                        break;
                    default:
                        throw new InvalidOperationException();
                }

                result = result.Append(operatorString);

                result = _y.AppendTo(result, Precedence);

                return result;
            }

            protected override TResult GetObject<TResult>()
            {
                // Only bool and bool? requests run the lambda. Any other type is handed to the
                // base implementation.
                if (typeof(TResult) != typeof(bool) && typeof(TResult) != typeof(bool?))
                    return base.GetObject<TResult>();

                return (TResult)(object)_lambda();
            }
        }

        public abstract class MathDual : Dual
        {
            protected MathDual(DualPrecedence precedence, bool requireJsonEscape)
                : base(precedence, requireJsonEscape)
            {
            }
        }

        private sealed class Wrapped<T> : Value<T>
        {
            /// <summary>
            /// Value reads, the JSON-escape flag and printing are all passed to this node. Only the
            /// precedence, None, belongs to the wrapper.
            /// </summary>
            private readonly IDual _wrappedDual;

            public Wrapped(IDual wrappedDual)
                : base(DualPrecedence.None)
            {
                if (wrappedDual == null)
                    throw new ArgumentNullException(nameof(wrappedDual));

                _wrappedDual = wrappedDual;
            }

            protected override TResult GetObject<TResult>()
            {
                return _wrappedDual.GetObject<TResult>();
            }

            protected override bool GetRequireJsonEscape()
            {
                return _wrappedDual.RequireJsonEscape;
            }

            protected override SolriRexBase.LimitedExpressionWriter UncachedAppendTo(SolriRexBase.LimitedExpressionWriter writer)
            {
                // Calls the wrapped node's uncached renderer directly, skipping its bracket
                // decision and its cache. The cast requires the wrapped instance to be a Dual.
                return Dual.UncachedAppendTo(
                    (Dual) _wrappedDual, writer);
            }
        }

        private sealed partial class RuntimeMathDual : MathDual
        {
            private readonly IDual _x;
            private readonly IDual _y;
            private readonly string _operator;

            public static RuntimeMathDual Concat(Dual x, Dual y, bool requireJsonEscape)
            {
                x = x ?? NullValue;
                y = y ?? NullValue;

                // Concatenation shares one precedence level with addition and subtraction, so
                // a&b+c prints without brackets.
                return new RuntimeMathDual(x, y, "&", DualPrecedence.AdditionSubtractionAndConcatenation, requireJsonEscape);
            }

            public static RuntimeMathDual Sum(Dual x, Dual y, bool requireJsonEscape)
            {
                x = x ?? NullValue;
                y = y ?? NullValue;

                return new RuntimeMathDual(x, y, "+", DualPrecedence.AdditionSubtractionAndConcatenation, requireJsonEscape);
            }

            public static RuntimeMathDual Substract(Dual x, Dual y, bool requireJsonEscape)
            {
                x = x ?? NullValue;
                y = y ?? NullValue;

                return new RuntimeMathDual(x, y, "-", DualPrecedence.AdditionSubtractionAndConcatenation, requireJsonEscape);
            }

            public static RuntimeMathDual Multiply(Dual x, Dual y, bool requireJsonEscape)
            {
                x = x ?? NullValue;
                y = y ?? NullValue;

                // Multiplication and division share the BitwiseShlShrNot level, which binds
                // tighter than addition, so a*(b+c) keeps its brackets.
                return new RuntimeMathDual(x, y, "*", DualPrecedence.BitwiseShlShrNot, requireJsonEscape);
            }
            public static RuntimeMathDual Divide(Dual x, Dual y, bool requireJsonEscape)
            {
                x = x ?? NullValue;
                y = y ?? NullValue;

                return new RuntimeMathDual(x, y, "/", DualPrecedence.BitwiseShlShrNot, requireJsonEscape);
            }

            /// <summary>
            /// Unary forms leave _x null, which makes _operator a prefix written before the single
            /// operand held in _y.
            /// </summary>
            public static RuntimeMathDual LogicalNegate(Dual x, bool requireJsonEscape)
            {
                x = x ?? NullValue;

                return new RuntimeMathDual(null, x, "not ", DualPrecedence.Not, requireJsonEscape);
            }

            public static RuntimeMathDual Negate(Dual x, bool requireJsonEscape)
            {
                x = x ?? NullValue;

                return new RuntimeMathDual(null, x, "-", DualPrecedence.Not, requireJsonEscape);
            }

            /// <summary>
            /// The denormalized text is stored as the operator with no operands, so it is printed
            /// exactly as given, at the precedence of a parameter or external formula.
            /// </summary>
            public static RuntimeMathDual GenericExpression(string expression, bool requireJsonEscape)
            {
                expression = GarvovexHelper.DenormalizeExpression(expression, false);

                return new RuntimeMathDual(null, null, expression, DualPrecedence.ParameterOrExternalFormula, requireJsonEscape);
            }

            /// <summary>
            /// Prints the given expression in a chosen precedence context with no operator of its
            /// own. Its brackets depend on that precedence and the parent's.
            /// </summary>
            public static RuntimeMathDual DualExpression(Dual expression, DualPrecedence precedence, bool requireJsonEscape)
            {
                return new RuntimeMathDual(expression, null, null, precedence, requireJsonEscape);
            }

            private RuntimeMathDual(IDual x, IDual y, string @operator, DualPrecedence precedence, bool requireJsonEscape)
                : base(precedence, requireJsonEscape)
            {
                _x = x;
                _y = y;
                _operator = @operator;
            }

            protected override SolriRexBase.LimitedExpressionWriter UncachedAppendTo(SolriRexBase.LimitedExpressionWriter writer)
            {
                // A null _x marks a unary or text-only node, and printing starts directly with the
                // operator.
                var result = ReferenceEquals(_x, null) ? writer : _x.AppendTo(writer, Precedence);
                result = _operator == null ? result : result.Append(_operator);
                // The right operand of a binary operator is bracketed when it sits at the same
                // level, so an operand such as b-c in a-(b-c) or a&(b-c) keeps its grouping.
                var rightPrecedence = !ReferenceEquals(_x, null)
                    ? Precedence - 1
                    : Precedence;
                // With a unary operator, the operand is compared against this node's own
                // precedence. For example, not a=b prints its comparison bare when the comparison
                // level is not below Not, and brackets it otherwise.
                result = ReferenceEquals(_y, null) ? result : _y.AppendTo(result, rightPrecedence);

                return result;
            }
        }

        public abstract partial class FuncDual : Dual
        {
            /// <summary>
            /// The first constructor fills the name, set analysis, modifiers, total modifier and
            /// arguments. The second sets only _formatter, which leaves all of these unset.
            /// </summary>
            private readonly string _functionName;
            private readonly TGarvovexSetAnalysis _setAnalysis;
            private readonly string _modifiers;
            private readonly TotalModifier _totalModifier;
            private readonly object[] _args;
            private readonly Func<SolriRexBase.LimitedExpressionWriter, SolriRexBase.LimitedExpressionWriter> _formatter;

            protected FuncDual(string functionName, bool requireJsonEscape, TGarvovexSetAnalysis setAnalysis, string modifiers, TotalModifier totalModifier,
                params object[] args)
                : base(DualPrecedence.Const, requireJsonEscape)
            {
                _functionName = functionName;
                _setAnalysis = setAnalysis;
                _modifiers = modifiers;
                _totalModifier = totalModifier;
                // A null argument array is stored as an empty one, so code that reads _args does
                // not need to check for null.
                _args = args ?? new object[0];
            }

            protected FuncDual(Func<SolriRexBase.LimitedExpressionWriter, SolriRexBase.LimitedExpressionWriter> formatter, bool requireJsonEscape)
                : base(DualPrecedence.Const, requireJsonEscape)
            {
                // Printing for nodes built this way is expected to come from the formatter,
                // because every other field stays at its default.
                _formatter = formatter;
            }
        }
        #endregion
    }
}
