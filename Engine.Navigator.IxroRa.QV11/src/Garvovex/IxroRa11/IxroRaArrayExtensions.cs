/*
 * Turns any object with a readable int Count and an int-indexed Item property into an enumerable,
 * locating both properties by reflection. The typed overload checks that the item type can be
 * assigned to TResult. The untyped overload builds the generic iterator with MakeGenericMethod,
 * using the item property's own type. Both overloads check the property shape first and throw
 * InvalidCastException when it does not fit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Garvovex.IxroRa11
{

    internal static class IxroRaArrayExtensions
    {

        private static readonly MethodInfo AsEnumerableIteratorInfo = typeof(IxroRaArrayExtensions).GetMethod("AsEnumerableIterator", BindingFlags.NonPublic | BindingFlags.Static);

        private static IEnumerable<TResult> AsEnumerableIterator<TSource, TResult>(TSource @this, PropertyInfo countInfo, PropertyInfo itemInfo) where TSource : class
        {
            // Binds the indexer getter as an open-instance delegate that takes the source and an
            // index, so reading each item avoids a reflection Invoke call.
            var getItem = (Func<TSource,int,TResult>)Delegate.CreateDelegate(typeof(Func<TSource,int,TResult>), itemInfo.GetMethod);
            // The count is read once, here, when the sequence is built, not when it is enumerated.
            var count = (int)countInfo.GetMethod.Invoke(@this, null);
            // Items are fetched in parallel, but AsOrdered keeps results in index order; for
            // example, count 3 yields items 0, 1 and 2 in that order.
            return ParallelEnumerable.Range(0, count).AsOrdered().Select(idx => getItem(@this, idx));
        }

        public static IEnumerable<TResult> AsEnumerable<TSource, TResult>(this TSource @this) where TSource : class
        {

            if (@this == null)
            {
                throw new ArgumentNullException("this");
            }

            var countInfo = typeof(TSource).GetProperty("Count");
            var itemInfo = typeof(TSource).GetProperty("Item");

            if (!countInfo.CanRead || countInfo.PropertyType != typeof(int) || countInfo.GetIndexParameters().Length != 0)
            {
                throw new InvalidCastException();
            }

            var itemIndexParameters = itemInfo.GetIndexParameters();

            if (!itemInfo.CanRead || !itemInfo.PropertyType.IsAssignableTo<TResult>() || itemIndexParameters.Length != 1 || itemIndexParameters[0].ParameterType != typeof(int))
            {
                throw new InvalidCastException();
            }

            return AsEnumerableIterator<TSource, TResult>(@this, countInfo, itemInfo);
        }

        public static IEnumerable AsEnumerable<TSource>(this TSource @this) where TSource : class
        {

            if (@this == null)
            {
                throw new ArgumentNullException("this");
            }

            var countInfo = typeof(TSource).GetProperty("Count");
            var itemInfo = typeof(TSource).GetProperty("Item");

            if (!countInfo.CanRead || countInfo.PropertyType != typeof(int) || countInfo.GetIndexParameters().Length != 0)
            {
                throw new InvalidCastException();
            }

            var itemIndexParameters = itemInfo.GetIndexParameters();

            if (!itemInfo.CanRead || itemIndexParameters.Length != 1 || itemIndexParameters[0].ParameterType != typeof(int))
            {
                throw new InvalidCastException();
            }

            // The item property's declared type becomes TResult, so the untyped sequence yields
            // items of that type, seen as object.
            var ienumerableType = AsEnumerableIteratorInfo.MakeGenericMethod(typeof(TSource), itemInfo.PropertyType);

            return (IEnumerable)ienumerableType.Invoke(null, new object[] {@this, countInfo, itemInfo});
        }
    }

}
