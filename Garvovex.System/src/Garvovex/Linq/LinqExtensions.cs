/*
 * Runs action once on each element in enumeration order; an empty sequence never calls it.
 */
using System.Collections.Generic;

namespace Garvovex.Linq
{
    public static class LinqExtensions
    {
        public static void ForEach<TSource>(this IEnumerable<TSource> @this, System.Action<TSource> action)
        {
            foreach (var source in @this)
            {
                action(source);
            }
        }
    }
}
