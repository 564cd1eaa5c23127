using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;

namespace System.Linq.Expressions
{
    /// <summary>
    /// Walks an expression tree like <see cref="ExpressionVisitor"/> and rebuilds the nodes whose
    /// children changed. Every node is visited through InnerVisit together with the type that its
    /// place in the parent expects (a parameter type for an argument, the return type for a
    /// lambda body, otherwise the node's own type); argument lists go through VisitExpressionList.
    /// </summary>
    public abstract class ExpressionVisitorEx
    {
        /// <summary>
        /// There is one walker per visitor, and it routes every child back through this instance.
        /// </summary>
        private readonly Walker _walker;

        protected ExpressionVisitorEx()
        {
            _walker = new Walker(this);
        }

        public Expression Visit(Expression exp)
        {
            // The root is expected to keep its own type, and null gives null.
            return InnerVisit(exp?.Type, exp);
        }

        protected virtual Expression InnerVisit(Type expectedReturnType, Expression exp)
        {
            if (exp == null)
                return null;
            // Constant, Lambda and Call go by NodeType. Unary and binary nodes go by class, since
            // each class covers many node types. All other nodes only have their children visited,
            // through the walker.
            switch (exp.NodeType)
            {
                case ExpressionType.Constant:
                    return VisitConstant(expectedReturnType, (ConstantExpression)exp);
                case ExpressionType.Lambda:
                    return VisitLambda(expectedReturnType, (LambdaExpression)exp);
                case ExpressionType.Call:
                    return VisitMethodCall(expectedReturnType, (MethodCallExpression)exp);
                default:
                    if (exp is UnaryExpression unary)
                        return VisitUnary(expectedReturnType, unary);
                    if (exp is BinaryExpression binary)
                        return VisitBinary(expectedReturnType, binary);
                    return _walker.VisitChildren(exp);
            }
        }

        protected virtual Expression VisitUnary(Type expectedReturnType, UnaryExpression u)
        {
            return _walker.VisitChildren(u);
        }

        protected virtual Expression VisitBinary(Type expectedReturnType, BinaryExpression b)
        {
            return _walker.VisitChildren(b);
        }

        protected virtual Expression VisitMethodCall(Type expectedReturnType, MethodCallExpression m)
        {
            return _walker.VisitChildren(m);
        }

        protected virtual Expression VisitConstant(Type expectedReturnType, ConstantExpression c)
        {
            return c;
        }

        protected virtual Expression VisitLambda(Type expectedReturnType, LambdaExpression lambda)
        {
            var body = InnerVisit(lambda.ReturnType, lambda.Body);
            // Parameters are reused unvisited, so the body must keep using those same nodes.
            // Expression.Lambda throws if the new body's type does not fit lambda.ReturnType.
            return body == lambda.Body ? lambda : Expression.Lambda(lambda.Type, body, lambda.Name, lambda.TailCall, lambda.Parameters);
        }

        protected virtual ReadOnlyCollection<Expression> VisitExpressionList(ReadOnlyCollection<Type> expectedTypes, ReadOnlyCollection<Expression> original)
        {
            List<Expression> list = null;
            for (int i = 0; i < original.Count; i++)
            {
                // When expectedTypes is null or too short, the argument's own type is used.
                var visited = InnerVisit(expectedTypes != null && i < expectedTypes.Count ? expectedTypes[i] : original[i].Type, original[i]);
                if (list != null)
                    list.Add(visited);
                else if (visited != original[i])
                {
                    // Copy-on-write. With three arguments where only the second changes, list
                    // starts as [a0] and then gets v1 and v2. When nothing changes, the original
                    // collection is returned, so Update keeps the node.
                    list = new List<Expression>(original.Take(i));
                    list.Add(visited);
                }
            }
            return list == null ? original : list.AsReadOnly();
        }

        /// <summary>
        /// Hands each child back to the owner's InnerVisit, and the argument lists to its
        /// VisitExpressionList with the parameter types they are passed to.
        /// </summary>
        private sealed class Walker : ExpressionVisitor
        {
            private readonly ExpressionVisitorEx _owner;

            public Walker(ExpressionVisitorEx owner)
            {
                _owner = owner;
            }

            public Expression VisitChildren(Expression node)
            {
                // base.Visit dispatches to the overrides here, and their children come back
                // through the Visit override below.
                return base.Visit(node);
            }

            public override Expression Visit(Expression node)
            {
                return _owner.InnerVisit(node?.Type, node);
            }

            private ReadOnlyCollection<Expression> VisitList(IEnumerable<ParameterInfo> parameters, ReadOnlyCollection<Expression> arguments)
            {
                // For ref and out parameters ParameterType is the by-ref type, not the argument's
                // own type.
                return _owner.VisitExpressionList(parameters?.Select(p => p.ParameterType).ToList().AsReadOnly(), arguments);
            }

            protected override Expression VisitMethodCall(MethodCallExpression node)
            {
                return node.Update(Visit(node.Object), VisitList(node.Method.GetParameters(), node.Arguments));
            }

            protected override Expression VisitInvocation(InvocationExpression node)
            {
                var expression = Visit(node.Expression);
                // Uses the Invoke parameters of the original delegate type. If Invoke is missing,
                // the types are null and the arguments keep their own types.
                return node.Update(expression, VisitList(node.Expression.Type.GetMethod("Invoke")?.GetParameters(), node.Arguments));
            }

            protected override Expression VisitNew(NewExpression node)
            {
                // Constructor is null for a parameterless value-type new, so the arguments keep
                // their own types.
                return node.Update(VisitList(node.Constructor?.GetParameters(), node.Arguments));
            }

            protected override ElementInit VisitElementInit(ElementInit node)
            {
                return node.Update(VisitList(node.AddMethod.GetParameters(), node.Arguments));
            }

            protected override Expression VisitNewArray(NewArrayExpression node)
            {
                // Initializer elements are expected as the array's element type, and
                // NewArrayBounds sizes as int.
                var elementType = node.NodeType == ExpressionType.NewArrayInit ? node.Type.GetElementType() : typeof(int);
                return node.Update(_owner.VisitExpressionList(Enumerable.Repeat(elementType, node.Expressions.Count).ToList().AsReadOnly(), node.Expressions));
            }
        }
    }
}
