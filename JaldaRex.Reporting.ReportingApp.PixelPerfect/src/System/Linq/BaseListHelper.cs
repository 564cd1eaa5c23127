/*
 * Turns any IBaseList into an IEnumerable by reading its indexer for each position from 0 to Count
 * - 1. The first call for a given TSource searches by reflection for a readable default indexer
 * that takes an int or an object. It then builds a typed delegate through the generic
 * InnerCreateEnumerable and caches it, so later calls for that TSource skip the reflection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace System.Linq
{
    static class BaseListHelper
    {
        /// <summary>
        /// Keyed by the static type argument TSource, not the runtime type, so an interface type
        /// and a class type get separate entries.
        /// </summary>
        static Dictionary<Type, Func<JaldaRex.Reporting.Interfaces.IBaseList, IEnumerable>> cacheCreateEnumerable = new Dictionary<Type, Func<JaldaRex.Reporting.Interfaces.IBaseList, IEnumerable>>();

        private static IEnumerable InnerCreateEnumerable<TSource, TIndexer, TResult>(this object source, MethodInfo getValueMethod)
            where TSource : JaldaRex.Reporting.Interfaces.IBaseList
        {
            // Passing a null target for an instance getter gives an open delegate whose first
            // argument is the list instance.
            Func<TSource, TIndexer, TResult> getValue = (Func<TSource, TIndexer, TResult>)Delegate.CreateDelegate(typeof(Func<TSource, TIndexer, TResult>), null, getValueMethod);
            // Cast<TIndexer> turns each int position into the indexer's parameter type, boxing it
            // when that type is object; enumeration is deferred, so Count is read each time the
            // result is enumerated.
            Func<JaldaRex.Reporting.Interfaces.IBaseList, IEnumerable> func = (JaldaRex.Reporting.Interfaces.IBaseList src) => Enumerable.Range(0, src.Count).Cast<TIndexer>().Select(i => getValue((TSource)src, i));
            // Dictionary.Add throws if an entry for TSource already exists.
            cacheCreateEnumerable.Add(typeof(TSource), func);
            return func((TSource)source);
        }

        public static IEnumerable ToEnumerable<TSource>(this TSource source)
            where TSource : JaldaRex.Reporting.Interfaces.IBaseList
        {
            Func<JaldaRex.Reporting.Interfaces.IBaseList, IEnumerable> func;
            if (cacheCreateEnumerable.TryGetValue(typeof(TSource), out func))
            {
                return func(source);
            }
            else
            {
                // Accepts one-parameter indexers whose parameter is int or object;
                // typeof(int).IsAssignableFrom holds only for int itself.
                var checkParameters = new Func<ParameterInfo[], bool>(parameters => parameters.Length == 1 && (typeof(int).IsAssignableFrom(parameters[0].ParameterType) || parameters[0].ParameterType == typeof(object)));
                PropertyInfo property = typeof(TSource).GetDefaultMembers().Concat(typeof(TSource).GetInterfaces().SelectMany(t => t.GetDefaultMembers()))
                    .OfType<PropertyInfo>().FirstOrDefault(prop => prop.CanRead && checkParameters(prop.GetIndexParameters()));

                // A type with no matching indexer or no getter enumerates as empty and is not
                // cached, so the search runs again on every call.
                if (property == null) { return Enumerable.Empty<object>(); }
                MethodInfo getValueMethod = property.GetGetMethod();
                if (getValueMethod == null) { return Enumerable.Empty<object>(); }
                MethodInfo createEnumerable = typeof(BaseListHelper).GetMethod("InnerCreateEnumerable", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.InvokeMethod);
                createEnumerable = createEnumerable.MakeGenericMethod(typeof(TSource), getValueMethod.GetParameters()[0].ParameterType, getValueMethod.ReturnType);
                // Binds source as the first argument of the extension method, leaving only
                // getValueMethod to pass.
                Func<MethodInfo, IEnumerable> creator = (Func<MethodInfo, IEnumerable>)Delegate.CreateDelegate(typeof(Func<MethodInfo, IEnumerable>), source, createEnumerable);
                return creator(getValueMethod);
            }
        }
    }
}
