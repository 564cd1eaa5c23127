using System.Linq;
using System.Linq.Expressions;

namespace System.Reflection
{
    /// <summary>
    /// Reflection by example: the member named in a lambda, and delegates over methods and fields
    /// that may be non-public or typed more loosely than the member itself.
    /// </summary>
    public static class ReflectionUtils
    {
        /// <summary>
        /// Stands for the arguments of a selector lambda that a ref or out parameter needs.
        /// </summary>
        public sealed class Args
        {
            public ArgRef<T> ArgByRef<T>()
            {
                return new ArgRef<T>();
            }
        }

        public sealed class ArgRef<T>
        {
            public T Arg;
        }

        /// <summary>
        /// A selector lambda over an instance of T that calls the method to name.
        /// </summary>
        public delegate object MethodSelector<in T>(T instance, Args args);

        /// <summary>
        /// The method called by the selector; the instance only gives T.
        /// </summary>
        public static MethodInfo GetMedthodInfo<T, TResult>(T instance, Expression<Func<T, TResult>> selector)
        {
            return selector.GetMedthodInfo();
        }

        public static MethodInfo GetMedthodInfo<T, TResult>(T instance, Expression<Func<T, Args, TResult>> selector)
        {
            return selector.GetMedthodInfo();
        }

        public static PropertyInfo GetPropertyInfo<T, TProperty>(T instance, Expression<Func<T, TProperty>> selector)
        {
            return (PropertyInfo)((MemberExpression)Unconvert(selector.Body)).Member;
        }

        /// <summary>
        /// The method that the body of the lambda calls.
        /// </summary>
        public static MethodInfo GetMedthodInfo(this LambdaExpression selector)
        {
            return ((MethodCallExpression)Unconvert(selector.Body)).Method;
        }

        /// <summary>
        /// A delegate of type TDelegate over the method. With convertTypes, an instance method takes
        /// its instance as the first delegate parameter, and the arguments and the result are
        /// converted between the delegate's types and the method's; otherwise the types must match.
        /// </summary>
        public static TDelegate CreateDelegate<TDelegate>(this MethodInfo method, bool convertTypes) where TDelegate : class
        {
            if (!convertTypes)
                return (TDelegate)(object)method.CreateDelegate(typeof(TDelegate));
            var parameters = typeof(TDelegate).GetMethod("Invoke").GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            var instance = method.IsStatic ? null : Expression.Convert(parameters[0], method.DeclaringType);
            var arguments = method.GetParameters().Zip(parameters.Skip(method.IsStatic ? 0 : 1), (p, a) => (Expression)Expression.Convert(a, p.ParameterType));
            Expression body = Expression.Call(instance, method, arguments);
            var returnType = typeof(TDelegate).GetMethod("Invoke").ReturnType;
            if (returnType != typeof(void))
                body = Expression.Convert(body, returnType);
            return Expression.Lambda<TDelegate>(body, parameters).Compile();
        }

        /// <summary>
        /// An action that sets the field of a target to a value, converting both from the given
        /// types when convertTypes is set.
        /// </summary>
        public static Action<TTarget, TValue> GetSetAction<TTarget, TValue>(this FieldInfo field, bool convertTypes)
        {
            var target = Expression.Parameter(typeof(TTarget), "target");
            var value = Expression.Parameter(typeof(TValue), "value");
            Expression instance = field.IsStatic ? null : target;
            Expression newValue = value;
            if (convertTypes)
            {
                instance = instance == null ? null : Expression.Convert(instance, field.DeclaringType);
                newValue = Expression.Convert(value, field.FieldType);
            }
            return Expression.Lambda<Action<TTarget, TValue>>(Expression.Assign(Expression.Field(instance, field), newValue), target, value).Compile();
        }

        private static Expression Unconvert(Expression expression)
        {
            while (expression.NodeType == ExpressionType.Convert || expression.NodeType == ExpressionType.ConvertChecked)
                expression = ((UnaryExpression)expression).Operand;
            return expression;
        }
    }
}
