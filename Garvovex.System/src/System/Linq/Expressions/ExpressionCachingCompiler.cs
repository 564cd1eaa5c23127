using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.CodeDom.Compiler;
using System.Globalization;
using System.Linq;
using System.Threading;
using Garvovex.Collections;

namespace System.Linq.Expressions
{
    /// <summary>
    /// Compile an expression to be delegate, immutable constants are subject to be precompiled.
    /// </summary>
    public class ExpressionCachingCompiler : ExpressionVisitorEx
    {
        private static ExpressionCachingCompiler.Repository _defaultRepository;
        /// <summary>
        /// The default repository to work on. Note that the default repository constructs a clean cache upon first call.
        /// </summary>
        public static Repository DefaultRepository
        {
            get
            {
                return LazyInitializer.EnsureInitialized(ref _defaultRepository, () => new Repository());
            }
        }

        /// <summary>
        /// Precompile immutable lambda by using a shared precompiled-lambdas cache.
        /// </summary>
        private static bool TryPrecompileLambda(Expression lambda, out Delegate compiledLambda, params object[] ignoreObjects)
        {
            var LambdaExpression = lambda as LambdaExpression;
            if (LambdaExpression == null
                || !ExpressionUtil.IsImmutableExpression(lambda, false, null, true, ignoreObjects))
            {
                compiledLambda = null;
                return false;
            }

            // A failed compile is cached as null, so the same lambda is not compiled again and
            // later lookups also return false.
            compiledLambda = PrecompiledLambdas.GetOrAdd(LambdaExpression, key =>
            {
                try
                {
                    return key.Compile();
                }
                catch
                {
                    return null;
                }
            });
            // Only a lambda whose body and constants are all immutable reaches the cache; anything
            // else is compiled by the caller.
            return compiledLambda != null;
        }
        /// <summary>
        /// Compile an expression, detect if the expression is a constant-invoke-expression then just unbox the constant instead of delegating it.
        /// </summary>
        public static T Compile<T>(Expression<T> expression)
        {
            // A normalized lambda has the form "(args) => constantDelegate(args)"; when the
            // invoked constant already has the requested delegate type it is returned directly,
            // skipping a compile.
            InvocationExpression InvocationExpression = expression.Body as InvocationExpression;
            if (InvocationExpression == null
                || InvocationExpression.Expression.Type != expression.Type)
            {
                return expression.Compile();
            }
            ConstantExpression ConstantExpression = InvocationExpression.Expression as ConstantExpression;
            if (ConstantExpression == null)
            {
                return expression.Compile();
            }
            return (T)ConstantExpression.Value;
        }

        private readonly HashSet<ParameterExpression> _requiredParameterExpressions = new HashSet<ParameterExpression>();

        /// <summary>
        /// Keys compare by reference, so two equal but distinct constant values each get their own
        /// parameter, while repeated uses of one object share a single parameter.
        /// </summary>
        private readonly Dictionary<object, ParameterExpression> _replacedConstantExpressions = new Dictionary<object, ParameterExpression>(ReferenceEqualityComparer.Default);

        /// <summary>
        /// Create a new expression with an explicit/shared repository.
        /// </summary>
        protected ExpressionCachingCompiler(Repository repository)
        {
            _repository = repository ?? DefaultRepository;
        }

        /// <summary>
        /// Create a new expression with the default repository.
        /// </summary>
        public ExpressionCachingCompiler()
            : this(null)
        {
        }

        /// <summary>
        /// Create an exact-same type for sub-visting, different type might call different constructors.
        /// </summary>
        protected virtual ExpressionCachingCompiler New()
        {
            return new ExpressionCachingCompiler();
        }

        /// <summary>
        /// Exchange the input value with a new parameter expression.
        /// </summary>
        protected ParameterExpression ExchangeConstantWithParamater(ConstantExpression constantExpression)
        {
            ParameterExpression parameterExpression;
            if (!_replacedConstantExpressions.TryGetValue(constantExpression.Value, out parameterExpression))
            {
                // The first closure-like constant becomes the "body" parameter; it is not counted
                // in the "argN" numbering, so names stay arg0, arg1, ... after it.
                if (_bodyType == null && constantExpression.Type.IsPossibleClosureType())
                {
                    parameterExpression = Expression.Parameter(constantExpression.Type, "body");
                    _bodyType = constantExpression.Type;
                }
                else
                {
                    // With "body" already in the dictionary the count is one higher than the
                    // number of argN names, hence the subtraction; e.g. body plus two args gives
                    // the next name arg2.
                    parameterExpression = Expression.Parameter(constantExpression.Type, string.Format(CultureInfo.InvariantCulture, "arg{0}", _replacedConstantExpressions.Count - (_bodyType == null ? 0 : 1)));
                }
                _replacedConstantExpressions.Add(constantExpression.Value, parameterExpression);
            }

            return parameterExpression;
        }

        private Type _bodyType;
        private bool _rewriteImpossible;
        private readonly IRepository _repository;

        /// <summary>
        /// Visit an expression, recording the parameters it needs and exchanging mutable constants with parameters.
        /// Once a rewrite turns out to be impossible, expressions are returned as visited.
        /// </summary>
        protected override Expression InnerVisit(Type expectedReturnType, Expression exp)
        {
            Expression visitedExpression = base.InnerVisit(expectedReturnType, exp);
            //return as is
            if (_rewriteImpossible)
            {
                return visitedExpression;
            }
            var visitedParameter = visitedExpression as ParameterExpression;
            if (visitedParameter != null)
            {
                //record for "Merge-to-one-lambda"
                _requiredParameterExpressions.Add(visitedParameter);
                return visitedParameter;
            }
            //exempt all immutable-expressions
            if (ExpressionUtil.IsImmutableExpression(visitedExpression, false, null, false))
            {
                return visitedExpression;
            }
            var visitedConstant = visitedExpression as ConstantExpression;
            if (visitedConstant == null)
            {
                //rewrite impossible, so visit again and return the result as is
                _rewriteImpossible = true;
                // Once the flag is set the re-visit returns every node as visited, so the whole
                // subtree is kept unrewritten instead of only part of it being parameterized.
                return InnerVisit(expectedReturnType, exp);
            }
            return ExchangeConstantWithParamater(visitedConstant);
        }

        /// <summary>
        /// Whether or not to skip the rewrite while we are still inside a eager-challenging (rewriting capable) lambda-expression.
        /// </summary>
        private Expression VisitLambda(Type expectedReturnType, LambdaExpression lambda, bool skipRewrite)
        {
            if (skipRewrite)
            {
                // Called on the fresh child visitor, so the lambda's own body is visited without
                // recursing back into this override for the same lambda.
                return base.VisitLambda(expectedReturnType, lambda);
            }
            return VisitLambda(expectedReturnType, lambda);
        }

        protected override Expression VisitLambda(Type expectedReturnType, LambdaExpression lambda)
        {
            // A separate visitor per lambda keeps its required parameters and replaced constants
            // apart from the parent's until they are merged below.
            var p = New();
            p._rewriteImpossible = _rewriteImpossible;
            Expression v = p.VisitLambda(expectedReturnType, lambda, true);
            // The child's failure is copied up, so one lambda that cannot be rewritten stops
            // rewriting in every enclosing lambda too.
            _rewriteImpossible = p._rewriteImpossible;

            //_rewriteImpossible so exit deeper visit, just return immediate-visited lambda
            var visitedLambda = v as LambdaExpression;
            if (_rewriteImpossible || visitedLambda == null)
            {
                return v;
            }

            //Inner lambda variables should be excluded, because they would always exists in an inner own-domain
            ParameterExpression[] requiredParameterOfChild = p._requiredParameterExpressions.Except(visitedLambda.Parameters).ToArray();

            bool hasVariable = p._replacedConstantExpressions.Count > 0 || requiredParameterOfChild.Any();
            //manipulate lambda with mutable constants/variables
            if (hasVariable)
            {
                //prepare for function-lambda combined with hasReplacedConstantExpression = true;
                _requiredParameterExpressions.UnionWith(requiredParameterOfChild);
                foreach (var kv in p._replacedConstantExpressions)
                {
                    if (!_replacedConstantExpressions.ContainsKey(kv.Key))
                    {
                        _replacedConstantExpressions.Add(kv.Key, kv.Value);
                    }
                }
                //let body-name-reserved constant-parameters be the ahead one in argument-lists
                var firstOrder = p._replacedConstantExpressions.Where(pair => pair.Value.Name == "body").ToArray();

                #region Sort replacedParameters to make `constant`-named parameters more friendly for debugging
                // Order is "body" first, then the rest sorted by name. Argument order in the
                // invocation must match the parameter order here, since both are built from the
                // same arrays.
                var replaceParameters = firstOrder.Concat(p._replacedConstantExpressions.Except(firstOrder).OrderBy(pair => pair.Value.Name)).ToArray();

                var totalParameters = p._requiredParameterExpressions;

                // Parameter list is captured outer parameters followed by the replaced constants,
                // e.g. (x, body, arg0, arg1) for one captured parameter and three constants.
                ParameterExpression[] lambdaParameters = totalParameters.Concat(replaceParameters.Select(pair => pair.Value)).ToArray();
                #endregion Sort replacedParameters to make `constant`-named parameters more friendly for debugging

                // This lambda has no closure constants left, so structurally equal lambdas from
                // other calls map to the same entry in the shared precompiled cache.
                LambdaExpression lambdaToBePrecompiled = Expression.Lambda(visitedLambda.Body, lambda.Name + "_immutable", lambdaParameters);

                Delegate precompiledLambda;
                if (!TryPrecompileLambda(lambdaToBePrecompiled, out precompiledLambda))
                {
                    return visitedLambda;
                }

                // Arguments are looked up in this instance's dictionary, so a constant already
                // replaced by the parent reuses the parent's parameter instead of the child's.
                var arguments = totalParameters.OfType<Expression>().Concat(replaceParameters.Select(pair => _replacedConstantExpressions[pair.Key])).ToArray();
                var invocationExpression = Expression.Invoke(Expression.Constant(precompiledLambda), arguments);
                return Expression.Lambda(lambda.Type, invocationExpression, lambda.Name, visitedLambda.Parameters);
            }

            //manipulate lambda without mutable-constants
            Delegate noConstantPrecompiledLambda;
            if (TryPrecompileLambda(visitedLambda, out noConstantPrecompiledLambda))
            {
                // Without captured values the lambda just forwards its own parameters to the
                // cached delegate.
                return Expression.Lambda(lambda.Type, Expression.Invoke(Expression.Constant(noConstantPrecompiledLambda), visitedLambda.Parameters), lambda.Name, visitedLambda.Parameters);
            }

            return visitedLambda;
        }

        protected override ReadOnlyCollection<Expression> VisitExpressionList(ReadOnlyCollection<Type> expectedTypes, ReadOnlyCollection<Expression> original)
        {
            // Lambdas whose body was reduced to a call of a constant delegate with exactly their
            // own parameters are replaced by that delegate constant itself, removing one
            // invocation layer.
            var v = base.VisitExpressionList(expectedTypes, original);
            int index = 0;
            for (; index < v.Count; index++)
            {
                if (v[index] is LambdaExpression)
                {
                    break;
                }
            }
            //no conversion
            if (index >= v.Count)
            {
                return v;
            }
            var newArgs = new List<Expression>(v.Take(index));
            for (; index < v.Count; index++)
            {
                var arg = v[index];
                var asLambda = arg as LambdaExpression;
                if (asLambda == null)
                {
                    newArgs.Add(arg);
                    continue;
                }
                //asLambda != null
                var invocationExpression = asLambda.Body as InvocationExpression;
                if (invocationExpression == null)
                {
                    newArgs.Add(arg);
                    continue;
                }
                var invocationExpressionExpression = invocationExpression.Expression as ConstantExpression;
                if (invocationExpressionExpression == null)
                {
                    newArgs.Add(arg);
                    continue;
                }
                // The delegate type must match the lambda type and the arguments must be the
                // lambda's parameters in the same order; otherwise substituting the constant would
                // change meaning.
                if (invocationExpressionExpression.Type != asLambda.Type
                    || invocationExpressionExpression.Value == null
                    || !invocationExpression.Arguments.SequenceEqual(asLambda.Parameters))
                {
                    newArgs.Add(arg);
                    continue;
                }
                //arg has been critically visited and shrank to one step
                newArgs.Add(invocationExpressionExpression);
            }
            return newArgs.AsReadOnly();
        }

        /// <summary>
        /// Public entry for normalize a lambda-expression.
        /// </summary>
        /// <param name="expressionKey"></param>
        /// <returns></returns>
        public Expression<T> Normalize<T>(Expression<T> expressionKey)
        {
            object[] constants;
            // The key has every mutable constant replaced by a typed null, so expressions that
            // differ only in captured values share one key; constants holds the values in
            // first-seen order.
            Expression<T> lambdaLinkKey = ExpressionKeyfier.MakeKeyAndCollectMutableConstants(expressionKey, out constants);
            Func<Type, object[], LambdaExpression> lambdaLinker;
            if (_repository.TryGetLambdaLinker(lambdaLinkKey, out lambdaLinker))
            {
                // Cache hit: the stored linker rebuilds the invocation with this call's constants,
                // with no visit or compile.
                return (Expression<T>)lambdaLinker(typeof(T), constants);
            }
            Expression expression = Visit(expressionKey);
            var lambda = (Expression<T>)expression;

            InvocationExpression invocation = lambda.Body as InvocationExpression;
            if (invocation == null)
            {
                return lambda;
            }
            //know-how of determining ConstantOrdinal:
            //if the constant's value equals the "ordinal"-constants in closure, then that constant is the one
            Expression[] lambdaBodyToBeNormalizedArguments = invocation.Arguments.GroupJoin(_replacedConstantExpressions, a => a, c => c.Value,
                (a, cs) => cs.Select(c => Expression.Constant(c.Key, c.Value.Type)).FirstOrDefault()
                    ?? a).ToArray();

            // Positions into the key's constant array let the linker pick this call's values
            // later; -1 marks arguments that are not collected constants and are reused unchanged.
            var constantOrder = lambdaBodyToBeNormalizedArguments.Select(arg =>
            {
                var asConst = arg as ConstantExpression;
                if (asConst != null)
                {
                    // Constants are matched by reference, so each captured object keeps its own
                    // position in the constant array.
                    return Array.FindIndex(constants, c => ReferenceEquals(c, asConst.Value));
                }
                return -1;
            }).ToArray();
            Func<Type, object[], LambdaExpression> cachedLambdaLinker = (lambdaDelegateType, constantArray) =>
            {
                Expression[] replacedConstants = invocation.Arguments.Zip(constantOrder, (p, idx) =>
                {
                    if (idx < 0)
                    {
                        return p;
                    }
                    return Expression.Constant(constantArray[idx], p.Type);
                }).ToArray();

                return Expression.Lambda(lambdaDelegateType, Expression.Invoke(invocation.Expression, replacedConstants), lambda.Name, lambda.Parameters);
            };

            // A concurrent add of the same key keeps the first linker; either builds an equivalent
            // lambda.
            _repository.TryAdd(lambdaLinkKey, cachedLambdaLinker);
            return Expression.Lambda<T>(Expression.Invoke(invocation.Expression, lambdaBodyToBeNormalizedArguments), lambda.Name, lambda.Parameters);
        }

        /// <summary>
        /// Public entry for normalize a lambda-expression and then compile it, e.g. on the process of building a delegate.
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        public T NormalizeAndCompile<T>(Expression<T> expression)
        {
            return Compile(Normalize(expression));
        }

        private static readonly ConcurrentDictionary<LambdaExpression, Delegate> PrecompiledLambdas =
            new ConcurrentDictionary<LambdaExpression, Delegate>(ExpressionEqualityComparer.Default);

        private class ExpressionKeyfier : ExpressionVisitorEx
        {
            public static Expression<T> MakeKeyAndCollectMutableConstants<T>(Expression<T> expression, out object[] constantValues)
            {
                var p = new ExpressionKeyfier();
                Expression<T> keyLambda = (Expression<T>)p.InnerVisit(null, expression);
                constantValues = p._constantValues.ToArray();
                return keyLambda;
            }

            //"Mutable" constants are collected once each and replaced with null placeholders
            protected override Expression VisitConstant(Type expectedReturnType, ConstantExpression c)
            {
                Expression v = base.VisitConstant(expectedReturnType, c);
                var constantExpression = v as ConstantExpression;
                //exempt all immutable-expressions
                if (constantExpression == null
                    || ExpressionUtil.IsImmutableExpression(constantExpression, false, null, false))
                {
                    return v;
                }
                // Each object is collected once; repeated references still become null
                // placeholders so the key shape stays the same.
                if (_foundConstantValues.Contains(constantExpression.Value))
                {
                    return Expression.Constant(null, constantExpression.Type);
                }
                _foundConstantValues.Add(constantExpression.Value);
                _constantValues.Add(constantExpression.Value);
                return Expression.Constant(null, constantExpression.Type);
            }

            private readonly HashSet<object> _foundConstantValues = new HashSet<object>(ReferenceEqualityComparer.Default);
            private readonly List<object> _constantValues = new List<object>();
        }

        #region Cache-repository
        /// <summary>
        /// Repository for compiled expressions!
        /// </summary>
        public sealed class Repository : IRepository
        {
            /// <summary>
            /// Keys are compared with the given comparison mode, so keys that differ only in the
            /// null placeholders for constants count as equal.
            /// </summary>
            private readonly ConcurrentDictionary<LambdaExpression, Func<Type, object[], LambdaExpression>> _lambdaLinkers =
                new ConcurrentDictionary<LambdaExpression, Func<Type, object[], LambdaExpression>>(
                    new ExpressionEqualityComparer(MutableExpressionComparison.CompareType));

            /// <summary>
            /// The total number of the expressions has been precompiled.
            /// </summary>
            public int Count { get { return _lambdaLinkers.Count; } }

            /// <summary>
            /// Clear the current repository.
            /// </summary>
            public void Clear()
            {
                _lambdaLinkers.Clear();
            }

            #region IRepository

            bool IRepository.TryGetLambdaLinker(LambdaExpression linkerKey, out Func<Type, object[], LambdaExpression> lambdaLinker)
            {
                return _lambdaLinkers.TryGetValue(linkerKey, out lambdaLinker);
            }

            void IRepository.TryAdd(LambdaExpression linkerKey, Func<Type, object[], LambdaExpression> lambdaLinker)
            {
                _lambdaLinkers.TryAdd(linkerKey, lambdaLinker);
            }
            #endregion IRepository
        }
        private interface IRepository
        {
            bool TryGetLambdaLinker(LambdaExpression linkerKey, out Func<Type, object[], LambdaExpression> lambdaLinker);
            void TryAdd(LambdaExpression linkerKey, Func<Type, object[], LambdaExpression> lambdaLinker);
        }
        #endregion Cache-repository
    }
}
