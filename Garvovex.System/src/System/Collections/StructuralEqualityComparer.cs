/*
 * Wraps the shared structural equality comparer from StructuralComparisonsEx as
 * IEqualityComparer<T>, so arrays and tuples can key generic dictionaries and sets by their
 * content. Each call re-reads the shared property, which keeps its first choice.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace System.Collections
{
    public class StructuralEqualityComparer<T> : IEqualityComparer<T>
        where T : IStructuralEquatable
    {
        private static readonly StructuralEqualityComparer<T> DefaultComparer = new StructuralEqualityComparer<T>();

        public static StructuralEqualityComparer<T> Default
        {
            get
            {
                return DefaultComparer;
            }
        }


        public bool Equals(T x, T y)
        {
            return StructuralComparisonsEx.StructuralEqualityComparer.Equals(x, y);
        }

        public int GetHashCode(T obj)
        {
            return StructuralComparisonsEx.StructuralEqualityComparer.GetHashCode(obj);
        }
    }
}
