/*
 * Static helpers of two kinds. The first builds delegates with expression trees and caches them in
 * static dictionaries: conversion functions, and getters and setters for properties. The second
 * finds a SimpleDataSource through IDataSourcesService, for the report controls' design-mode
 * handling. Each cache is filled on first request for a key and returned as-is afterwards. When a
 * property is declared on a base type, its getter or setter is built by first building the base
 * type's delegate, then wrapping it with a conversion. Each type in the chain therefore gets its
 * own cache entry.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using DevExpress.XtraReports.Native;
using DevExpress.XtraReports.UI;

namespace JaldaRex.Reporting.ReportingApp.PixelPerfect
{
    internal static class Helper
    {
        /// <summary>
        /// Compiled conversion delegates keyed by (source type, target type). Only the two-type
        /// TryCast adds entries.
        /// </summary>
        static readonly Dictionary<Tuple<Type, Type>, Delegate> tryCastDelegates = new Dictionary<Tuple<Type, Type>, Delegate>();
        /// <summary>
        /// Open generic InvokeMethod handle. The one-type TryCast closes it over the runtime types.
        /// </summary>
        static readonly MethodInfo baseInnerTryCast = typeof(Helper).GetMethod("InnerTryCast", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.InvokeMethod);
        /// <summary>
        /// Bridge that lets reflection call the two-type TryCast with the runtime type as S.
        /// </summary>
        static R InnerTryCast<S, R>(S obj)
        {
            return obj.TryCast<S, R>();
        }

        /// <summary>
        /// Converts by obj's runtime type, or object when obj is null. On a cache hit, the delegate
        /// runs through DynamicInvoke. Otherwise InnerTryCast is closed over the runtime type,
        /// which compiles and caches the delegate. For example, a boxed int requested as long gives
        /// the key (Int32, Int64), and the compiled Convert widens the value. Exceptions thrown
        /// inside come back wrapped in TargetInvocationException.
        /// </summary>
        public static R TryCast<R>(this object obj)
        {
            var objType = obj != null ? obj.GetType() : typeof(object);
            var nargKey = new Tuple<Type, Type>(objType, typeof(R));
            Delegate tryCast;
            if (tryCastDelegates.TryGetValue(nargKey, out tryCast))
            {
                return (R)tryCast.DynamicInvoke(obj);
            }
            else
            {
                var generic = baseInnerTryCast.MakeGenericMethod(objType, typeof(R));
                return (R)generic.Invoke(null, new[] { obj }); 
            }
        }

        /// <summary>
        /// On the first request for an (S, R) pair, compiles Func&lt;S, R&gt; from an
        /// expression-tree Convert of the parameter. Types with no defined conversion make
        /// Expression.Convert throw. A reference cast that fails at run time throws
        /// InvalidCastException.
        /// </summary>
        public static R TryCast<S, R>(this S obj)
        {
            var targ = new Tuple<Type, Type>(typeof(S), typeof(R));
            Delegate tryCast;
            if (tryCastDelegates.TryGetValue(targ, out tryCast))
            {
                return ((Func<S, R>)tryCast)(obj);
            }
            else
            {
                var prm = Expression.Parameter(typeof(S));
                var lambda = Expression.Lambda<Func<S, R>>(Expression.Convert(prm, typeof(R)), prm);
                var func = lambda.Compile();
                tryCastDelegates.Add(targ, func);
                
                return func(obj);
            }
        }


        /// <summary>
        /// Embeds an existing delegate as a constant and invokes it inside an expression tree,
        /// which lets a derived-type accessor call the base-type accessor.
        /// </summary>
        public static InvocationExpression ToExpression(this Delegate call, params Expression[] parameters)
        {
            return Expression.Invoke(Expression.Constant(call), parameters);
        }

        /// <summary>
        /// Accessor caches keyed by (type, property name). The string overloads read them, and the
        /// PropertyInfo overloads fill them.
        /// </summary>
        static readonly Dictionary<Tuple<Type, string>, Delegate> propertyGetLambdas = new Dictionary<Tuple<Type, string>, Delegate>();
        static readonly Dictionary<Tuple<Type, string>, Delegate> propertySetLambdas = new Dictionary<Tuple<Type, string>, Delegate>();

        /// <summary>
        /// Builds a Func&lt;objectType, PropertyType&gt;. If the property is declared on another
        /// type, the parameter is converted to that type and the declaring type's own getter is
        /// invoked. For example, for Derived.Name declared on Base, the result is d =&gt;
        /// getBase((Base)d), and both (Derived, Name) and (Base, Name) end up cached.
        /// </summary>
        public static Delegate MakePropertyGetLambda(Type objectType, PropertyInfo propertyInfo)
        {
            if (objectType == null)
                throw new ArgumentNullException("objectType");
            if (propertyInfo == null)
                throw new ArgumentNullException("propertyInfo");

            var nargKey = new Tuple<Type, string>(objectType, propertyInfo.Name);

            Delegate getDel;
            if (propertyGetLambdas.TryGetValue(nargKey, out getDel))
            {
                return getDel;
            }

            var decl = propertyInfo.DeclaringType;

            // GetDelegateType treats the last type as the return type, so the result is a Func
            // type.
            var type = Expression.GetDelegateType(objectType, propertyInfo.PropertyType);
            var objParam = Expression.Parameter(objectType);

            if (decl != objectType)
            {
                var objCnv = Expression.Convert(objParam, decl);
                var baseDel = MakePropertyGetLambda(decl, propertyInfo);

                getDel = Expression.Lambda(type, baseDel.ToExpression(objCnv), objParam).Compile();
            }
            else
            {
                var expr = Expression.Property(objParam, propertyInfo);
                getDel = Expression.Lambda(type, expr, objParam).Compile();
            }

            propertyGetLambdas[nargKey] = getDel;


            return getDel;
        }

        /// <summary>
        /// Uses the same scheme as the getter but produces Action&lt;objectType, PropertyType&gt;.
        /// A property without a setter is rejected before the cache is consulted.
        /// </summary>
        public static Delegate MakePropertySetLambda(Type objectType, PropertyInfo propertyInfo)
        {
            if (objectType == null)
                throw new ArgumentNullException("objectType");
            if (propertyInfo == null)
                throw new ArgumentNullException("propertyInfo");
            if (!propertyInfo.CanWrite)
                throw new InvalidOperationException(string.Format("{0} is read only!", propertyInfo));

            var nargKey = new Tuple<Type, string>(objectType, propertyInfo.Name);

            Delegate setDel;
            if (propertySetLambdas.TryGetValue(nargKey, out setDel))
            {
                return setDel;
            }

            var decl = propertyInfo.DeclaringType;
            // The trailing void makes GetDelegateType return an Action type.
            var type = Expression.GetDelegateType(objectType, propertyInfo.PropertyType, typeof(void));
            var objParam = Expression.Parameter(objectType);
            var valueParam = Expression.Parameter(propertyInfo.PropertyType);

            if (decl != objectType)
            {
                var baseDel = MakePropertySetLambda(decl, propertyInfo);
                var objCnv = Expression.Convert(objParam, decl);

                setDel = Expression.Lambda(type, baseDel.ToExpression(objCnv, valueParam), objParam, valueParam).Compile();
            }
            else
            {
                // GetSetMethod(true) also returns a non-public setter, so a private set accessor
                // is called too.
                var expr = Expression.Call(objParam, propertyInfo.GetSetMethod(true), valueParam);
                setDel = Expression.Lambda(type, expr, objParam, valueParam).Compile();
            }

            propertySetLambdas[nargKey] = setDel;

            return setDel;
        }

        /// <summary>
        /// The cache is checked by name before the property is resolved, so a hit ignores
        /// bindingFlags. Default means the plain GetProperty overload. If no property matches,
        /// propInfo is null and the PropertyInfo overload throws ArgumentNullException.
        /// </summary>
        public static Delegate MakePropertyGetLambda(Type objectType, string propertyName, BindingFlags bindingFlags = BindingFlags.Default)
        {
            var nargKey = Tuple.Create(objectType, propertyName);
            Delegate getDel;
            if (propertyGetLambdas.TryGetValue(nargKey, out getDel))
            {
                return getDel;
            }
            var propInfo = bindingFlags == BindingFlags.Default ? objectType.GetProperty(propertyName) : objectType.GetProperty(propertyName, bindingFlags);
            return MakePropertyGetLambda(objectType, propInfo);
        }

        /// <summary>
        /// Uses the same name-first cache check as the string getter overload, so a cached setter
        /// is returned whatever bindingFlags says.
        /// </summary>
        public static Delegate MakePropertySetLambda(Type objectType, string propertyName, BindingFlags bindingFlags = BindingFlags.Default)
        {
            var nargKey = Tuple.Create(objectType, propertyName);
            Delegate setDel;
            if (propertySetLambdas.TryGetValue(nargKey, out setDel))
            {
                return setDel;
            }
            var propInfo = bindingFlags == BindingFlags.Default ? objectType.GetProperty(propertyName) : objectType.GetProperty(propertyName, bindingFlags);

            if (!propInfo.CanWrite)
                throw new InvalidOperationException(string.Format("{0} is read only!", propInfo));

            return MakePropertySetLambda(objectType, propInfo);
        }

        /// <summary>
        /// The built delegate is typed by the actual instance and property types. The cast
        /// therefore fails when TPropertyValue is incompatible, for example when int is requested
        /// from a string property.
        /// </summary>
        public static Func<TInstance, TPropertyValue> MakePropertyGetLambda<TInstance, TPropertyValue>(string propertyName, BindingFlags bindingFlags = BindingFlags.Default)
        {
            return (Func<TInstance, TPropertyValue>)MakePropertyGetLambda(typeof(TInstance), propertyName, bindingFlags);
        }

        public static Action<TInstance, TPropertyValue> MakePropertySetLambda<TInstance, TPropertyValue>(string propertyName, BindingFlags bindingFlags = BindingFlags.Default)
        {
            return (Action<TInstance, TPropertyValue>)MakePropertySetLambda(typeof(TInstance), propertyName, bindingFlags);
        }

        /// <summary>
        /// Null control gives null. The control's Site is tried first. If that gives nothing and
        /// the control is an IDataContainer, the services of its effective data source are tried.
        /// </summary>
        public static SimpleDataSource GetSimpleDataSource(this XRControl control, Func<IDataSourcesService, SimpleDataSource> getDataSource)
        {
            if (control == null)
                return null;

            var result = control.Site.GetSimpleDataSource(getDataSource);

            if (result == null && control is IDataContainer)
                result = ((control as IDataContainer).GetEffectiveDataSource() as IServiceProvider).GetSimpleDataSource(getDataSource);

            return result;
        }

        /// <summary>
        /// Returns null when the provider is null, when it exposes no IDataSourcesService, or when
        /// the selector returns null. Otherwise it returns the selector's result; the controls pass
        /// dss =&gt; dss.Tables.
        /// </summary>
        public static SimpleDataSource GetSimpleDataSource(this IServiceProvider serviceProvider, Func<IDataSourcesService, SimpleDataSource> getDataSource)
        {
            if (serviceProvider == null)
                return null;

            var dataSourcesService = (IDataSourcesService)serviceProvider.GetService(typeof(IDataSourcesService));
            if (dataSourcesService == null)
                return null;

            var result = getDataSource(dataSourcesService);
            if (result == null)
                return null;

            return result;
        }

    }
}
