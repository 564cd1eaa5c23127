/*
 * Declares a generic list contract that layers, on top of IList<T> and the non-generic
 * ICollection, the extra members List<T> has. These are binary search, ranged copy, predicate
 * searches from either end, ranged IndexOf and LastIndexOf, and a settable Capacity. The
 * collection interfaces of this namespace build on it.
 */
using System;
using System.Collections.Generic;
namespace Garvovex.Cells.Wrapper
{
    public interface ICollectionBase<T> : IList<T>, ICollection<T>, IEnumerable<T>, System.Collections.ICollection, System.Collections.IEnumerable
    {
        int BinarySearch(T item);
        int BinarySearch(T item, System.Collections.Generic.IComparer<T> comparer);
        int BinarySearch(int index, int count, T item, System.Collections.Generic.IComparer<T> comparer);
        void CopyTo(T[] array);
        /// <summary>
        /// Ranged overloads take a start index and a count, and CopyTo also takes the destination
        /// offset arrayIndex.
        /// </summary>
        void CopyTo(int index, T[] array, int arrayIndex, int count);
        bool Exists(Predicate<T> match);
        T Find(Predicate<T> match);
        List<T> FindAll(Predicate<T> match);
        int FindIndex(Predicate<T> match);
        int FindIndex(int startIndex, Predicate<T> match);
        int FindIndex(int startIndex, int count, Predicate<T> match);
        T FindLast(Predicate<T> match);
        int FindLastIndex(Predicate<T> match);
        int FindLastIndex(int startIndex, Predicate<T> match);
        int FindLastIndex(int startIndex, int count, Predicate<T> match);
        int IndexOf(T item, int index);
        int IndexOf(T item, int index, int count);
        int LastIndexOf(T item);
        int LastIndexOf(T item, int index);
        int LastIndexOf(T item, int index, int count);
        int Capacity { get; set; }
    }
}
