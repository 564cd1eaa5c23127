/*
 * Folds logical duals with constant operands into a truth value, and adds short constructors that
 * forward to fuller overloads with default flags. RuntimeLogical's lambda calls Compute, which
 * reads truth values for And, Or and Xor and compares constants for the comparison operators. Any
 * operand that is not a constant of the needed kind ends in ArgumentException.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

namespace Engine.Navigator.SolriRex.Expressions
{
    public partial class GarvovexExpressions<TGarvovexExpressionContext, TGarvovexSetAnalysis, TGarvovexDocument, TGarvovexField, TGarvovexVariable, TGarvovexHelper>
    {
        public abstract partial class Dual
        {
            /// <summary>
            /// The second base argument is passed as false.
            /// </summary>
            protected Dual(DualPrecedence precedence)
                : this(precedence, false)
            {
            }
        }

        private sealed partial class RuntimeLogical
        {
            /// <summary>
            /// The lambda works the truth value out from constant operands only; any other operand
            /// makes it throw ArgumentException, which Is reads as "not known".
            /// </summary>
            private RuntimeLogical(Dual x, Dual y, ExpressionType @operator)
                : base(GetPrecedenceByExpressionType(@operator), false)
            {
                _x = x;
                _y = y;
                _operator = @operator;
                // The lambda reads the stored operands each time it runs, so nothing is computed
                // at construction.
                _lambda = () => Compute(_x, _operator, _y);
            }

            private static bool Compute(IDual x, ExpressionType @operator, IDual y)
            {
                switch (@operator)
                {
                    // AndAlso and OrElse short-circuit: false AND a non-constant gives false and
                    // true OR a non-constant gives true without throwing, while ExclusiveOr always
                    // needs both truth values.
                    case ExpressionType.AndAlso:
                        return Truth(x) && Truth(y);
                    case ExpressionType.OrElse:
                        return Truth(x) || Truth(y);
                    case ExpressionType.ExclusiveOr:
                        return Truth(x) ^ Truth(y);
                }

                var a = ConstantOf(x);
                var b = ConstantOf(y);
                int comparison;
                // Both operands must be doubles or both strings; 1 against "1" throws. Strings
                // compare ordinally ignoring case, so "abc" = "ABC" is true.
                if (a is double numberA && b is double numberB)
                    comparison = numberA.CompareTo(numberB);
                else if (a is string textA && b is string textB)
                    comparison = string.Compare(textA, textB, StringComparison.OrdinalIgnoreCase);
                else
                    throw new ArgumentException("Operands are not constants of one kind");

                switch (@operator)
                {
                    case ExpressionType.Equal: return comparison == 0;
                    case ExpressionType.NotEqual: return comparison != 0;
                    case ExpressionType.GreaterThan: return comparison > 0;
                    case ExpressionType.GreaterThanOrEqual: return comparison >= 0;
                    case ExpressionType.LessThan: return comparison < 0;
                    // Every remaining operator, LessThanOrEqual included, takes this branch.
                    default: return comparison <= 0;
                }
            }

            private static bool Truth(IDual dual)
            {
                bool? truth;
                try
                {
                    // A NotSupportedException is rethrown as ArgumentException, and a null truth
                    // value also throws one, so callers see one exception type.
                    truth = dual.GetObject<bool?>();
                }
                catch (NotSupportedException e)
                {
                    throw new ArgumentException(e.Message, e);
                }
                return truth ?? throw new ArgumentException("Operand has no truth value");
            }

            private static object ConstantOf(IDual dual)
            {
                var value = dual.GetObject<object>();
                // An operand that still yields a dual has not been folded to a constant.
                if (value is IDual)
                    throw new ArgumentException("Operand is not a constant");
                return value;
            }
        }

        private sealed partial class RuntimeMathDual
        {
            /// <summary>
            /// The new dual inherits whether the wrapped expression needs JSON escaping.
            /// </summary>
            public static RuntimeMathDual DualExpression(Dual expression, DualPrecedence precedence)
                => DualExpression(expression, precedence, ((IDual)expression).RequireJsonEscape);
        }

        private sealed partial class RuntimeDualJson<T>
        {
            /// <summary>
            /// JSON text built from pieces; it is escaped like every JSON result.
            /// </summary>
            public RuntimeDualJson(Func<LimitedExpressionWriter, LimitedExpressionWriter> wrappedAppendTo, DualPrecedence precedence)
                : this(wrappedAppendTo, precedence, true)
            {
            }

            /// <summary>
            /// The JSON formula of a Dual, written at the given precedence.
            /// </summary>
            public RuntimeDualJson(Dual json, DualPrecedence precedence)
                : this(writer => ((IDual)json).AppendTo(writer, precedence), precedence, ((IDual)json).RequireJsonEscape)
            {
            }
        }
    }
}
