/*
 * Adapts the framework's non-generic structural comparer to IComparer<T> for structurally
 * comparable types such as arrays and tuples, so it can be passed to generic sort APIs. Because
 * the constructor is private, Default is the one shared instance.
 */
using System.Collections;
using System.Collections.Generic;

namespace System.Collections
{
    public class StructuralComparer<T> : IComparer<T>
        where T : IStructuralComparable
    {
        private readonly IComparer _comparer;

        private static readonly StructuralComparer<T> DefaultComparer = new StructuralComparer<T>();

        public static StructuralComparer<T> Default
        {
            get
            {
                return DefaultComparer;
            }
        }

        private StructuralComparer()
        {
            _comparer = StructuralComparisons.StructuralComparer;
        }

        public int Compare(T x, T y)
        {
            return _comparer.Compare(x, y);
        }
    }
}
