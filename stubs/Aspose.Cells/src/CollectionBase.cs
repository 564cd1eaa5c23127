// Stands in for Aspose.Cells.CollectionBase<T>, the list base of the library's collections.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Aspose.Cells
{
    public class CollectionBase<T> : IList<T>, ICollection
    {
        readonly List<T> _list = new List<T>();
        /// <summary>The items; a collection that shows another one's items live overrides it.</summary>
        protected virtual List<T> InnerList => _list;

        public T this[int index] { get => InnerList[index]; set => InnerList[index] = value; }
        public int Count => InnerList.Count;
        public int Capacity { get => InnerList.Capacity; set => InnerList.Capacity = value; }
        bool ICollection<T>.IsReadOnly => false;
        object ICollection.SyncRoot => ((ICollection)InnerList).SyncRoot;
        bool ICollection.IsSynchronized => false;

        void ICollection<T>.Add(T item) => InnerList.Add(item);
        void IList<T>.Insert(int index, T item) => InnerList.Insert(index, item);
        bool ICollection<T>.Remove(T item) => InnerList.Remove(item);
        public virtual void Clear() => InnerList.Clear();
        public virtual void RemoveAt(int index) => InnerList.RemoveAt(index);
        public bool Contains(T item) => InnerList.Contains(item);
        public void CopyTo(T[] array) => InnerList.CopyTo(array);
        public void CopyTo(T[] array, int arrayIndex) => InnerList.CopyTo(array, arrayIndex);
        public void CopyTo(int index, T[] array, int arrayIndex, int count) => InnerList.CopyTo(index, array, arrayIndex, count);
        void ICollection.CopyTo(Array array, int index) => ((ICollection)InnerList).CopyTo(array, index);
        public int IndexOf(T item) => InnerList.IndexOf(item);
        public int IndexOf(T item, int index) => InnerList.IndexOf(item, index);
        public int IndexOf(T item, int index, int count) => InnerList.IndexOf(item, index, count);
        public int LastIndexOf(T item) => InnerList.LastIndexOf(item);
        public int LastIndexOf(T item, int index) => InnerList.LastIndexOf(item, index);
        public int LastIndexOf(T item, int index, int count) => InnerList.LastIndexOf(item, index, count);
        public int BinarySearch(T item) => InnerList.BinarySearch(item);
        public int BinarySearch(T item, IComparer<T> comparer) => InnerList.BinarySearch(item, comparer);
        public int BinarySearch(int index, int count, T item, IComparer<T> comparer) => InnerList.BinarySearch(index, count, item, comparer);
        public bool Exists(Predicate<T> match) => InnerList.Exists(match);
        public T Find(Predicate<T> match) => InnerList.Find(match);
        public List<T> FindAll(Predicate<T> match) => InnerList.FindAll(match);
        public int FindIndex(Predicate<T> match) => InnerList.FindIndex(match);
        public int FindIndex(int startIndex, Predicate<T> match) => InnerList.FindIndex(startIndex, match);
        public int FindIndex(int startIndex, int count, Predicate<T> match) => InnerList.FindIndex(startIndex, count, match);
        public T FindLast(Predicate<T> match) => InnerList.FindLast(match);
        public int FindLastIndex(Predicate<T> match) => InnerList.FindLastIndex(match);
        public int FindLastIndex(int startIndex, Predicate<T> match) => InnerList.FindLastIndex(startIndex, match);
        public int FindLastIndex(int startIndex, int count, Predicate<T> match) => InnerList.FindLastIndex(startIndex, count, match);
        public IEnumerator<T> GetEnumerator() => InnerList.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => InnerList.GetEnumerator();
    }
}
