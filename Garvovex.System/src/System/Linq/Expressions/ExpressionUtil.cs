/*
 * Holds two separate tools for LINQ expression trees. The Replace overloads let a caller build a
 * lambda around placeholder Func delegates, then splice other parameterless lambdas in at every
 * call of a placeholder, one placeholder per SubstituteVisitor pass. The immutability checks walk
 * a tree depth-first through Enumerate and GetSubExpressions, yielding each distinct node once.
 * GetMutableExpressions keeps nodes it cannot prove immutable, and IsImmutableExpression drops
 * constants the caller chose to ignore, returning true only when none are left.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace System.Linq.Expressions
{
	public static class ExpressionUtil
	{
		/// <summary>
		/// The caller's function receives a placeholder Func&lt;T1&gt; and returns a lambda that
		/// invokes it, e.g. p =&gt; () =&gt; p() + 1; with replacePart () =&gt; 5 the result is ()
		/// =&gt; 5 + 1, the replacement's body spliced in where p() was.
		/// </summary>
		public static Expression<Func<TResult>> Replace<T1, TResult>(Func<Func<T1>, Expression<Func<TResult>>> expression, Expression<Func<T1>> replacePart)
		{
			return SubstituteVisitor<T1, TResult>.Visit(expression, replacePart);
		}

		public static Expression<Func<T>> Replace<T>(Func<Func<T>, Expression<Func<T>>> expression, Expression<Func<T>> replacePart)
		{
			return Replace<T, T>(expression, replacePart);
		}

		/// <summary>
		/// Both placeholders are created here so the caller's function runs once; the tree is then
		/// rewritten for f2 first, and that result is rewritten again for f1. With asConstant each
		/// replacement is evaluated once now and embedded as a value instead of as its expression
		/// body.
		/// </summary>
		public static Expression<Func<TResult>> Replace<T1, T2, TResult>(Func<Func<T1>, Func<T2>, Expression<Func<TResult>>> expression, Expression<Func<T1>> replacePart1, Expression<Func<T2>> replacePart2, bool asConstant = false)
		{
			Func<T1> f1 = () => default(T1);
			Func<T2> f2 = () => default(T2);
			return SubstituteVisitor<T1, TResult>.Visit(SubstituteVisitor<T2, TResult>.Visit(expression(f1, f2), f2, replacePart2, asConstant), f1, replacePart1, asConstant);
		}

		public static Expression<Func<T>> Replace<T>(Func<Func<T>, Func<T>, Expression<Func<T>>> expression, Expression<Func<T>> replacePart1, Expression<Func<T>> replacePart2)
		{
			return Replace<T, T, T>(expression, replacePart1, replacePart2);
		}

		public static Expression<Func<TResult>> Replace<T1, T2, T3, TResult>(Func<Func<T1>, Func<T2>, Func<T3>, Expression<Func<TResult>>> expression, Expression<Func<T1>> replacePart1, Expression<Func<T2>> replacePart2, Expression<Func<T3>> replacePart3, bool asConstant = false)
		{
			Func<T1> f1 = () => default(T1);
			Func<T2> f2 = () => default(T2);
            Func<T3> f3 = () => default(T3);
			return SubstituteVisitor<T1, TResult>.Visit(SubstituteVisitor<T2, TResult>.Visit(SubstituteVisitor<T3, TResult>.Visit(expression(f1, f2, f3), f3, replacePart3, asConstant), f2, replacePart2, asConstant), f1, replacePart1, asConstant);
		}

		public static Expression<Func<T>> Replace<T>(Func<Func<T>, Func<T>, Func<T>, Expression<Func<T>>> expression, Expression<Func<T>> replacePart1, Expression<Func<T>> replacePart2, Expression<Func<T>> replacePart3)
		{
			return Replace<T, T, T, T>(expression, replacePart1, replacePart2, replacePart3);
		}

		/// <summary>
		/// Rewrites one placeholder: _original is the delegate instance to find and _replace the
		/// node put in place of each call to it. Because replacement lambdas take no parameters,
		/// their bodies can be spliced in directly without rebinding any parameter.
		/// </summary>
		private class SubstituteVisitor<T1, TResult> : ExpressionVisitor
		{
			private readonly Func<T1> _original;
			private readonly Expression _replace;

			private SubstituteVisitor(Func<T1> original, Expression replace)
			{
				_original = original;
				_replace = replace;
			}

			/// <summary>
			/// Makes its own placeholder, hands it to the caller's function to obtain the tree, and
			/// substitutes replace.Body for every call of that placeholder.
			/// </summary>
			public static Expression<Func<TResult>> Visit(Func<Func<T1>, Expression<Func<TResult>>> expr, Expression<Func<T1>> replace)
			{
				Func<T1> f1 = () => default(T1);
				return (Expression<Func<TResult>>)new SubstituteVisitor<T1, TResult>(f1, replace.Body).Visit(expr(f1));
			}

			/// <summary>
			/// The caller's tree was already built from the given original, so only substitution
			/// happens here. In the asConstant branch the replacement is compiled and run once.
			/// Expression.Constant types its node by the value's runtime type, so when that differs
			/// from T1 a Convert keeps the invocation's type, e.g. T1 = object and value "abc"
			/// gives Convert(Constant("abc"), object).
			/// </summary>
			public static Expression<Func<TResult>> Visit(Expression<Func<TResult>> expr, Func<T1> original,
				Expression<Func<T1>> replace, bool asConstant)
			{
				if (!asConstant)
					return (Expression<Func<TResult>>)new SubstituteVisitor<T1, TResult>(original, replace.Body).Visit(expr);
				var replacedValue = Expression.Constant(replace.Compile()());
				if (replacedValue.Type == typeof(T1))
					return (Expression<Func<TResult>>)new SubstituteVisitor<T1, TResult>(original, replacedValue).Visit(expr);
				return (Expression<Func<TResult>>)new SubstituteVisitor<T1, TResult>(original, Expression.Convert(replacedValue, typeof(T1))).Visit(expr);
			}

			/// <summary>
			/// A placeholder call is recognised by delegate identity, not by shape: any invocation
			/// whose target is a Func&lt;T1&gt; has that target expression compiled and run to
			/// fetch the delegate, and the whole call is replaced only when that delegate equals
			/// _original. Other invocations, including calls to a different Func&lt;T1&gt;, are
			/// visited normally so placeholders deeper inside them are still found.
			/// </summary>
			protected override Expression VisitInvocation(InvocationExpression node)
			{
				if (node.Expression.Type != typeof(Func<T1>))
					return base.VisitInvocation(node);
				var value = Expression.Lambda<Func<Func<T1>>>(node.Expression).Compile()();
				if (!Equals(value, _original))
					return base.VisitInvocation(node);
				return _replace;
			}
		}

		/// <summary>
		/// Node classes treated as immutable by GetMutableExpressions, which matches both the exact
		/// runtime type and any type assignable to a listed one. ConstantExpression,
		/// DynamicExpression and RuntimeVariablesExpression are absent; constants are judged by
		/// their value instead.
		/// </summary>
		private static readonly HashSet<Type> ImmutableExpressionTypes = new HashSet<Type>()
		{
			typeof(BinaryExpression),
			typeof(BlockExpression),
			typeof(ConditionalExpression),
			typeof(DebugInfoExpression),
			typeof(DefaultExpression),
			typeof(GotoExpression),
			typeof(IndexExpression),
			typeof(InvocationExpression),
			typeof(LabelExpression),
			typeof(LambdaExpression),
			typeof(ListInitExpression),
			typeof(LoopExpression),
			typeof(MemberExpression),
			typeof(MemberInitExpression),
			typeof(MethodCallExpression),
			typeof(NewArrayExpression),
			typeof(NewExpression),
			typeof(ParameterExpression),
			typeof(SwitchExpression),
			typeof(TryExpression),
			typeof(TypeBinaryExpression),
			typeof(UnaryExpression),
		};

		/// <summary>
		/// Only the argument expressions of each initializer are yielded; the Add method it calls
		/// is not an expression node.
		/// </summary>
		private static IEnumerable<Expression> EnumerateElementInits(IEnumerable<ElementInit> elementInits)
		{
			return elementInits.SelectMany(i => i.Arguments);
		}

		/// <summary>
		/// Flattens member bindings into the expressions they hold: assigned values,
		/// list-initializer arguments, and, by recursion, the contents of nested member bindings.
		/// </summary>
		private static IEnumerable<Expression> EnumerateBindings(IEnumerable<MemberBinding> bindings)
		{
			foreach (var binding in bindings)
			{
				var memberAssignment = binding as MemberAssignment;
				if (memberAssignment != null)
				{
					yield return memberAssignment.Expression;
				}
				var memberListBinding = binding as MemberListBinding;
				if (memberListBinding != null)
				{
					foreach (var expression in EnumerateElementInits(memberListBinding.Initializers))
					{
						yield return expression;
					}
				}
				var memberMemberBinding = binding as MemberMemberBinding;
				if (memberMemberBinding != null)
				{
					foreach (var expression in EnumerateBindings(memberMemberBinding.Bindings))
					{
						yield return expression;
					}
				}
			}
		}

		/// <summary>
		/// Returns the direct children of one node in a fixed order, or null for leaves (constant,
		/// debug info, default and parameter nodes). Entries can be null, such as a binary node's
		/// absent Conversion; Enumerate skips null nodes. Any node type not listed here, for
		/// example a custom extension node, throws NotSupportedException during enumeration.
		/// </summary>
		private static IEnumerable<Expression> GetSubExpressions(Expression expression)
		{
			var binaryExpression = (expression as BinaryExpression);
			if (binaryExpression != null)
				return new[] { binaryExpression.Left, binaryExpression.Right, binaryExpression.Conversion };
			var blockExpression = (expression as BlockExpression);
			if (blockExpression != null)
				return blockExpression.Variables.Concat(blockExpression.Expressions).Concat(new[] { blockExpression.Result });
			var conditionalExpression = (expression as ConditionalExpression);
			if (conditionalExpression != null)
				return new[] { conditionalExpression.Test, conditionalExpression.IfTrue, conditionalExpression.IfFalse };
			var constantExpression = (expression as ConstantExpression);
			if (constantExpression != null)
				return null;
			var debugInfoExpression = (expression as DebugInfoExpression);
			if (debugInfoExpression != null)
				return null;
			var defaultExpression = (expression as DefaultExpression);
			if (defaultExpression != null)
				return null;
			var dynamicExpression = (expression as DynamicExpression);
			if (dynamicExpression != null)
				return dynamicExpression.Arguments;
			var gotoExpression = (expression as GotoExpression);
			if (gotoExpression != null)
				return gotoExpression.Value.ToEnumerable();
			var indexExpression = (expression as IndexExpression);
			if (indexExpression != null)
				return indexExpression.Object.ToEnumerable().Concat(indexExpression.Arguments);
			var invocationExpression = (expression as InvocationExpression);
			if (invocationExpression != null)
				return invocationExpression.Expression.ToEnumerable().Concat(invocationExpression.Arguments);
			var labelExpression = (expression as LabelExpression);
			if (labelExpression != null)
				return labelExpression.DefaultValue.ToEnumerable();
			var lambdaExpression = (expression as LambdaExpression);
			if (lambdaExpression != null)
				return lambdaExpression.Parameters.Concat(lambdaExpression.Body.ToEnumerable());
			var listInitExpression = (expression as ListInitExpression);
			if (listInitExpression != null)
				return listInitExpression.NewExpression.ToEnumerable().Concat(EnumerateElementInits(listInitExpression.Initializers));
			var loopExpression = (expression as LoopExpression);
			if (loopExpression != null)
				return loopExpression.Body.ToEnumerable();
			var memberExpression = (expression as MemberExpression);
			if (memberExpression != null)
				return memberExpression.Expression.ToEnumerable();
			var memberInitExpression = (expression as MemberInitExpression);
			if (memberInitExpression != null)
				return memberInitExpression.NewExpression.ToEnumerable().Concat(EnumerateBindings(memberInitExpression.Bindings));
			var methodCallExpression = (expression as MethodCallExpression);
			if (methodCallExpression != null)
				return methodCallExpression.Object.ToEnumerable().Concat(methodCallExpression.Arguments);
			var newArrayExpression = (expression as NewArrayExpression);
			if (newArrayExpression != null)
				return newArrayExpression.Expressions;
			var newExpression = (expression as NewExpression);
			if (newExpression != null)
				return newExpression.Arguments;
			var parameterExpression = (expression as ParameterExpression);
			if (parameterExpression != null)
				return null;
			var runtimeVariablesExpression = (expression as RuntimeVariablesExpression);
			if (runtimeVariablesExpression != null)
				return runtimeVariablesExpression.Variables;
			var switchExpression = (expression as SwitchExpression);
			if (switchExpression != null)
				return switchExpression.SwitchValue.ToEnumerable().Concat(switchExpression.Cases.SelectMany(sc => sc.TestValues.Concat(sc.Body.ToEnumerable()))).Concat(switchExpression.DefaultBody.ToEnumerable());
			var tryExpression = (expression as TryExpression);
			if (tryExpression != null)
				return tryExpression.Body.ToEnumerable().Concat(tryExpression.Handlers.SelectMany(h => new[] { h.Variable, h.Filter, h.Body})).Concat(tryExpression.Finally.ToEnumerable()).Concat(tryExpression.Fault.ToEnumerable());
			var typeBinaryExpression = (expression as TypeBinaryExpression);
			if (typeBinaryExpression != null)
				return typeBinaryExpression.Expression.ToEnumerable();
			var unaryExpression = (expression as UnaryExpression);
			if (unaryExpression != null)
				return unaryExpression.Operand.ToEnumerable();

			throw new NotSupportedException();
		}

		/// <summary>
		/// Depth-first pre-order walk: each node is yielded before its children. The shared
		/// previous set makes a node instance reached by several paths, such as a parameter used in
		/// many places, appear once; the check before recursing avoids starting an iterator for a
		/// node already seen.
		/// </summary>
		private static IEnumerable<Expression> Enumerate(Expression expression, HashSet<Expression> previous)
		{
			if (expression != null && !previous.Contains(expression))
			{
				previous.Add(expression);
				yield return expression;
				var subExpressions = GetSubExpressions(expression);
				if (subExpressions != null)
				{
					foreach (var sub in subExpressions)
					{
						if (previous.Contains(sub))
							continue;
						foreach (var subSub in Enumerate(sub, previous))
						{
							yield return subSub;
						}
					}
				}
			}
		}

		internal static IEnumerable<Expression> ToExpressionEnumerable(this Expression @this)
		{
			// The set is created once per enumeration, so every enumeration of the result yields
			// all nodes.
			foreach (var expression in Enumerate(@this, new HashSet<Expression>()))
				yield return expression;
		}

		/// <summary>
		/// With visitTree false only the root is examined. Constants count as mutable unless their
		/// value is null, a value type, a string or a delegate, so Constant(new List&lt;int&gt;())
		/// is kept while Constant(5) is not. Dynamic and runtime-variables nodes are kept, listed
		/// node classes and their subclasses are dropped, and any other node type is kept.
		/// </summary>
		public static IEnumerable<Expression> GetMutableExpressions(this Expression @this, bool visitTree = true)
		{
			return (visitTree ? @this.ToExpressionEnumerable() : @this.ToEnumerable()).Where(expression =>
			{
				if (expression == null)
					return false;
				var constantExpression = expression as ConstantExpression;
				if (constantExpression != null)
				{
					if (constantExpression.Value == null || constantExpression.Value is ValueType ||
						constantExpression.Value is string || constantExpression.Value is Delegate)
						return false;
					return true;
				}
				var dynamicExpression = expression as DynamicExpression;
				if (dynamicExpression != null)
					return true;
				var runtimeVariablesExpression = expression as RuntimeVariablesExpression;
				if (runtimeVariablesExpression != null)
					return true;
				var type = expression.GetType();
				if (ImmutableExpressionTypes.Contains(type) ||
					ImmutableExpressionTypes.Any(t => type.IsAssignableTo(t)))
					return false;
				return true;
			});
		}

		/// <summary>
		/// Only constants can be excused: a mutable constant is ignored when
		/// ignorePossibleClosureTypes is set and its value's type passes IsPossibleClosureType,
		/// when the value itself is in ignoreObjects, or when its node type is in, or assignable to
		/// a type in, ignoreTypes. Any other mutable node, such as a dynamic node, makes the result
		/// false. Null ignore arguments count as empty.
		/// </summary>
		public static bool IsImmutableExpression(this Expression @this, bool ignorePossibleClosureTypes = false, Type[] ignoreTypes = null, bool visitTree = true, params object[] ignoreObjects)
		{
			var ignoreObjectsSet = (ignoreObjects ?? new object[0]).ToHashSet();
			var ignoreTypesSet = (ignoreTypes ?? new Type[0]).ToHashSet();
			var all = @this.GetMutableExpressions(visitTree).Where(expression =>
			{
				var constantExpression = expression as ConstantExpression;
				if (constantExpression == null)
					return true;
				if (ignorePossibleClosureTypes && constantExpression.Value.GetType().IsPossibleClosureType())
					return false;
				if (ignoreObjectsSet.Contains(constantExpression.Value))
					return false;
				if (ignoreTypesSet.Contains(constantExpression.Type) ||
					ignoreTypesSet.Any(constantExpression.Type.IsAssignableTo))
					return false;
				return true;
			});
			// Any stops at the first remaining mutable node, and the walk is lazy, so traversal
			// ends early on a false result.
			return !all.Any();
		}
	}
}
