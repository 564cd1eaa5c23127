/*
 * Decides whether two expression trees match, and hashes them to agree with that match, for use as
 * an IEqualityComparer<Expression>. Each tree is flattened through
 * ExpressionUtil.ToExpressionEnumerable with DebugInfoExpression nodes removed. Equals walks both
 * sequences in lockstep and asks InnerEquals to compare only each node's own data, so child
 * structure is checked through node order and sequence length. GetHashCode feeds the same
 * flattened nodes through EnumerateExpressionProperties, which yields per kind the values
 * InnerEquals compares. The MutableExpressionComparison chosen at construction controls how
 * constants that are not immutable are compared and hashed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace System.Linq.Expressions
{
    public sealed class ExpressionEqualityComparer : IEqualityComparer<Expression>
    {
        // Fields
        private static readonly ExpressionEqualityComparer DefaultField = new ExpressionEqualityComparer();
        /// <summary>
        /// Fixed at construction and read by both InnerEquals and EnumerateExpressionProperties, so
        /// equality and hashing of mutable constants follow the same mode.
        /// </summary>
        private readonly MutableExpressionComparison _mutableExpressionComparison;

        // Constructors
        public ExpressionEqualityComparer(MutableExpressionComparison mutableExpressionComparison)
            => _mutableExpressionComparison = mutableExpressionComparison;

        /// <summary>
        /// Defaults to Compare, so mutable constants are compared by value just like immutable
        /// ones; the static Default instance uses this mode.
        /// </summary>
        public ExpressionEqualityComparer()
            : this(MutableExpressionComparison.Compare)
        {
        }

        // Properties
        public static ExpressionEqualityComparer Default => DefaultField;

        // Methods
        private static IEnumerable<object> EnumerateLabelTargetProperties(LabelTarget target)
        {
            // A null target yields nothing, so a tree with a null label hashes one fewer property
            // than one with a typed label.
            if (target == null) yield break;
            yield return target.Type;
        }

        /// <summary>
        /// Only each initializer's AddMethod is yielded; the initializer's arguments are not part
        /// of this sequence.
        /// </summary>
        private static IEnumerable<object> EnumerateElementInitsProperties(IEnumerable<ElementInit> elementInits)
        {
            if (elementInits == null)
            {
                // Not an iterator, so the null check runs at call time; an empty MethodInfo
                // sequence passes as IEnumerable<object> through covariance.
                return Enumerable.Empty<MethodInfo>();
            }
            return elementInits.Select(xei => xei.AddMethod);
        }

        /// <summary>
        /// For each binding yields its BindingType and Member, then recurses into list initializers
        /// or nested member bindings. Order follows the bindings, so the same bindings in a
        /// different order give a different sequence.
        /// </summary>
        private static IEnumerable<object> EnumerateBindingsProperties(IEnumerable<MemberBinding> bindings)
        {
            if (bindings == null) yield break;
            foreach (var binding in bindings)
            {
                yield return binding.BindingType;
                yield return binding.Member;
                switch (binding)
                {
                    // An assignment adds nothing beyond kind and member here.
                    case MemberAssignment memberAssignment:
                        break;
                    case MemberListBinding memberListBinding:
                        foreach (var enumerateElementInitsProperty in EnumerateElementInitsProperties(memberListBinding.Initializers))
                        {
                            yield return enumerateElementInitsProperty;
                        }

                        break;
                    case MemberMemberBinding memberMemberBinding:
                        foreach (var enumerateBindingsProperty in EnumerateBindingsProperties(memberMemberBinding.Bindings))
                        {
                            yield return enumerateBindingsProperty;
                        }

                        break;
                    default:
                        // Any MemberBinding subclass other than the three handled ones cannot be
                        // compared or hashed.
                        throw new NotSupportedException();
                }
            }
        }

        private static bool CompareLabelTargets(LabelTarget xTarget, LabelTarget yTarget)
        {
            // Two distinct labels match when their Types agree; label identity and name are
            // ignored, so goto A and goto B with void targets compare equal.
            return object.ReferenceEquals(xTarget, yTarget) || (xTarget != null && yTarget != null && xTarget.Type == yTarget.Type);
        }

        private static bool CompareElementInits(IEnumerable<ElementInit> xElementInits, IEnumerable<ElementInit> yElementInits)
        {
            // Covers both lists being null as well as the same instance.
            if (object.ReferenceEquals(xElementInits, yElementInits))
            {
                return true;
            }
            if (xElementInits == null || yElementInits == null)
            {
                return false;
            }
            // Compares the ordered AddMethod sequences, so lists of different length or with a
            // different add method at any position fail.
            return Enumerable.SequenceEqual(EnumerateElementInitsProperties(xElementInits), EnumerateElementInitsProperties(yElementInits));
        }

        private static bool CompareBindings(IEnumerable<MemberBinding> xBindings, IEnumerable<MemberBinding> yBindings)
        {
            if (object.ReferenceEquals(xBindings, yBindings))
            {
                return true;
            }
            if (xBindings == null || yBindings == null)
            {
                return false;
            }
            // Compares the flattened kind/member sequences built by EnumerateBindingsProperties,
            // including nested bindings.
            return Enumerable.SequenceEqual(EnumerateBindingsProperties(xBindings), EnumerateBindingsProperties(yBindings));
        }

        private static IEnumerable<Expression> DefaultEnumerate(Expression expression)
        {
            // Debug info nodes are dropped so source-location markers affect neither equality nor
            // the hash.
            return ExpressionUtil.ToExpressionEnumerable(expression)
                .Where(e => !(e is DebugInfoExpression));
        }

        public bool Equals(Expression x, Expression y)
        {
            // Both enumerators are disposed by the using blocks whichever way the loop exits.
            using (var xEnumerator = DefaultEnumerate(x).GetEnumerator())
            using (var yEnumerator = DefaultEnumerate(y).GetEnumerator())
            {
                while (true)
                {
                    bool xHasElem = xEnumerator.MoveNext(),
                        yHasElem = yEnumerator.MoveNext();

                    // Ends when either side runs out: if x yields 3 nodes and y yields 4, the
                    // fourth step gives false and true, so the trees differ.
                    if (!xHasElem || !yHasElem)
                    {
                        // Any not empty returns false or both empty
                        return xHasElem == yHasElem;
                    }

                    // The first node pair that differs ends the walk with false.
                    if (!InnerEquals(xEnumerator.Current, yEnumerator.Current))
                    {
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Mixes every property of every flattened node into one value, position-weighted so the
        /// order of properties changes the result.
        /// </summary>
        public int GetHashCode(Expression obj)
        {
            int propertyIndex = 0;
            // Arithmetic below is not checked, so in the default unchecked context large hashes
            // wrap rather than throw.
            int hash = 31;
            foreach (var e in DefaultEnumerate(obj))
            {
                foreach (object property in EnumerateExpressionProperties(e))
                {
                    // Stops after 128 properties so huge trees hash in bounded time; trees that
                    // differ only beyond that point share a hash, and Equals still tells them
                    // apart.
                    if (propertyIndex == 128)
                    {
                        return hash;
                    }
                    // Null properties, such as a missing operator method or the Ignore mode's
                    // placeholder, contribute 0.
                    int hashCode = (property == null) ? 0 : property.GetHashCode();
                    // The multiplier cycles 3, 5, 7 by position. With property hashes 10 then 20:
                    // 31*3+10 = 103, then 103*5+20 = 535.
                    switch (propertyIndex % 3)
                    {
                        case 0:
                            hash = hash * 3 + hashCode;
                            break;
                        case 1:
                            hash = hash * 5 + hashCode;
                            break;
                        case 2:
                            hash = hash * 7 + hashCode;
                            break;
                    }
                    propertyIndex++;
                }
            }
            return hash;
        }

        /// <summary>
        /// Compares only the data a node holds itself; its children are checked as later entries of
        /// the flattened sequences walked by Equals.
        /// </summary>
        private bool InnerEquals(Expression x, Expression y)
        {
            // Two nulls match here; one null against a node does not.
            if (object.ReferenceEquals(x, y))
            {
                return true;
            }
            if (x == null || y == null)
            {
                return false;
            }
            // Kind and result type are checked once for all node classes, so the cases below only
            // look at extra data, and y is cast to x's class on the strength of this match.
            if (x.Type != y.Type || x.NodeType != y.NodeType)
            {
                return false;
            }
            switch (x)
            {
                case BinaryExpression c:
                {
                    var binary = (BinaryExpression)y;
                    // Method is null for built-in operators; object.Equals treats two nulls as
                    // equal.
                    return object.Equals(c.Method, binary.Method) && c.IsLifted == binary.IsLifted && c.IsLiftedToNull == binary.IsLiftedToNull;
                }
                // These node kinds are compared here only by Type and NodeType.
                case BlockExpression _:
                case ConditionalExpression _:
                    return true;
                case ConstantExpression c:
                {
                    var constant = (ConstantExpression)y;
                    // When both constants are immutable their values are compared whatever the
                    // mode.
                    if (ExpressionUtil.IsImmutableExpression(c) && ExpressionUtil.IsImmutableExpression(constant))
                    {
                        return object.Equals(c.Value, constant.Value);
                    }
                    switch (_mutableExpressionComparison)
                    {
                        case MutableExpressionComparison.Compare:
                            return object.Equals(c.Value, constant.Value);
                        case MutableExpressionComparison.CompareType:
                            // Type already matched above, so under this mode any two mutable
                            // constants of the same declared type are equal.
                            return c.Type == constant.Type;
                        case MutableExpressionComparison.CompareRuntimeType:
                            var xValue = c.Value;
                            var yValue = constant.Value;
                            // Uses the runtime type of the value, falling back to the declared
                            // type for null: two object-typed constants holding a string and an
                            // int differ, while one holding null equals another holding null.
                            return (xValue == null ? c.Type : xValue.GetType()) == (yValue == null ? constant.Type : yValue.GetType());
                        case MutableExpressionComparison.Ignore:
                            return true;
                        default:
                            // Reached only for a mode value outside the four handled ones.
                            throw new ArgumentOutOfRangeException();
                    }
                }
                case DebugInfoExpression _:
                case DefaultExpression _:
                    return true;
                case DynamicExpression c:
                {
                    var dynamic = (DynamicExpression)y;
                    // The binder is compared with object.Equals, so it depends on how the binder
                    // type defines equality.
                    return c.DelegateType == dynamic.DelegateType && object.Equals(c.Binder, dynamic.Binder);
                }
                case GotoExpression c:
                {
                    var gotoExpression = (GotoExpression)y;
                    // Both the goto kind (goto, return, break, continue) and the target's type
                    // must match.
                    return c.Kind == gotoExpression.Kind && CompareLabelTargets(c.Target, gotoExpression.Target);
                }
                case IndexExpression c:
                    return object.Equals(c.Indexer, ((IndexExpression)y).Indexer);
                case InvocationExpression _:
                    return true;
                case LabelExpression c:
                    return CompareLabelTargets(c.Target, ((LabelExpression)y).Target);
                case LambdaExpression c:
                {
                    var lambda = (LambdaExpression)y;
                    // Return type and tail-call flag are compared here; the lambda's name is not.
                    return c.ReturnType == lambda.ReturnType && c.TailCall == lambda.TailCall;
                }
                case ListInitExpression c:
                    return CompareElementInits(c.Initializers, ((ListInitExpression)y).Initializers);
                case LoopExpression c:
                {
                    var loop = (LoopExpression)y;
                    return CompareLabelTargets(c.BreakLabel, loop.BreakLabel) && CompareLabelTargets(c.ContinueLabel, loop.ContinueLabel);
                }
                case MemberExpression c:
                    return object.Equals(c.Member, ((MemberExpression)y).Member);
                case MemberInitExpression c:
                    return CompareBindings(c.Bindings, ((MemberInitExpression)y).Bindings);
                case MethodCallExpression c:
                    return object.Equals(c.Method, ((MethodCallExpression)y).Method);
                case NewArrayExpression _:
                    return true;
                case NewExpression c:
                {
                    var newExpression = (NewExpression)y;
                    // Members is compared as an ordered sequence; two nulls match through the
                    // reference check, while one null against a list fails.
                    return object.Equals(c.Constructor, newExpression.Constructor)
                        && (object.ReferenceEquals(c.Members, newExpression.Members)
                            || (c.Members != null && newExpression.Members != null && c.Members.SequenceEqual(newExpression.Members)));
                }
                case ParameterExpression c:
                    // Parameters carry no name or identity check, so the parameter in x => x
                    // matches the one in y => y when types and by-ref flags agree.
                    return c.IsByRef == ((ParameterExpression)y).IsByRef;
                case RuntimeVariablesExpression _:
                    return true;
                case SwitchExpression c:
                    // The switch's comparison method is compared; null on both sides counts as
                    // equal.
                    return object.Equals(c.Comparison, ((SwitchExpression)y).Comparison);
                case TryExpression _:
                    return true;
                case TypeBinaryExpression c:
                    // For a type test, the tested type must match as well as the result type.
                    return c.TypeOperand == ((TypeBinaryExpression)y).TypeOperand;
                case UnaryExpression c:
                {
                    var unary = (UnaryExpression)y;
                    return object.Equals(c.Method, unary.Method) && c.IsLifted == unary.IsLifted && c.IsLiftedToNull == unary.IsLiftedToNull;
                }
            }
            // Any node class not listed above, such as a custom extension node, is rejected.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Yields Type and NodeType, then per node kind the same values InnerEquals compares, so
        /// those values feed GetHashCode in a fixed order.
        /// </summary>
        private IEnumerable<object> EnumerateExpressionProperties(Expression expression)
        {
            if (expression == null) yield break;
            yield return expression.Type;
            yield return expression.NodeType;
            switch (expression)
            {
                case BinaryExpression binaryExpression:
                    yield return binaryExpression.Method;
                    yield return binaryExpression.IsLifted;
                    yield return binaryExpression.IsLiftedToNull;
                    break;
                case BlockExpression _:
                case ConditionalExpression _:
                    break;
                case ConstantExpression c:
                    // Immutability is checked for this one constant alone, and an immutable
                    // constant hashes its value in every mode.
                    if (ExpressionUtil.IsImmutableExpression(c))
                    {
                        yield return c.Value;
                        break;
                    }

                    switch (_mutableExpressionComparison)
                    {
                        case MutableExpressionComparison.Compare:
                            yield return c.Value;
                            break;
                        case MutableExpressionComparison.CompareType:
                            yield return c.Type;
                            break;
                        case MutableExpressionComparison.CompareRuntimeType:
                            var constantValue = c.Value;
                            yield return constantValue == null ? c.Type : constantValue.GetType();
                            break;
                        case MutableExpressionComparison.Ignore:
                            // A null placeholder keeps mutable constants from moving the hash,
                            // matching Ignore's equality that accepts any value.
                            yield return null;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                    break;
                case DebugInfoExpression _:
                case DefaultExpression _:
                    break;
                case DynamicExpression c:
                    yield return c.DelegateType;
                    yield return c.Binder;
                    break;
                case GotoExpression c:
                    yield return c.Kind;
                    foreach (var enumerateLabelTargetProperty in EnumerateLabelTargetProperties(c.Target))
                    {
                        yield return enumerateLabelTargetProperty;
                    }
                    break;
                case IndexExpression c:
                    yield return c.Indexer;
                    break;
                case InvocationExpression _:
                    break;
                case LabelExpression c:
                    foreach (var enumerateLabelTargetProperty in EnumerateLabelTargetProperties(c.Target))
                    {
                        yield return enumerateLabelTargetProperty;
                    }
                    break;
                case LambdaExpression c:
                    yield return c.ReturnType;
                    yield return c.TailCall;
                    break;
                case ListInitExpression c:
                    foreach (var enumerateElementInitsProperty in EnumerateElementInitsProperties(c.Initializers))
                    {
                        yield return enumerateElementInitsProperty;
                    }
                    break;
                case LoopExpression c:
                    // Break and continue labels are concatenated, each contributing its type only
                    // when present.
                    foreach (var enumerateLabelTargetProperty in EnumerateLabelTargetProperties(c.BreakLabel)
                        .Concat(EnumerateLabelTargetProperties(c.ContinueLabel)))
                    {
                        yield return enumerateLabelTargetProperty;
                    }
                    break;
                case MemberExpression c:
                    yield return c.Member;
                    break;
                case MemberInitExpression c:
                    foreach (var enumerateBindingsProperty in EnumerateBindingsProperties(c.Bindings))
                    {
                        yield return enumerateBindingsProperty;
                    }
                    break;
                case MethodCallExpression c:
                    yield return c.Method;
                    break;
                case NewArrayExpression _:
                    break;
                case NewExpression c:
                    yield return c.Constructor;
                    // Null Members yields nothing extra; otherwise each member follows the
                    // constructor in order.
                    if (c.Members != null)
                    {
                        foreach (MemberInfo member in c.Members)
                        {
                            yield return member;
                        }
                    }
                    break;
                case ParameterExpression c:
                    yield return c.IsByRef;
                    break;
                case RuntimeVariablesExpression _:
                    break;
                case SwitchExpression c:
                    yield return c.Comparison;
                    break;
                case TryExpression _:
                    break;
                case TypeBinaryExpression c:
                    yield return c.TypeOperand;
                    break;
                case UnaryExpression c:
                    yield return c.Method;
                    yield return c.IsLifted;
                    yield return c.IsLiftedToNull;
                    break;
                default:
                    // Unlisted node classes cannot be hashed, mirroring the rejection in
                    // InnerEquals.
                    throw new NotSupportedException();
            }
        }
    }
}
