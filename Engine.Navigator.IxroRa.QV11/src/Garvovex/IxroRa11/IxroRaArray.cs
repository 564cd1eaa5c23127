/*
 * Presents an indexed collection as an ICollection through three delegates, supplied by the owner,
 * for reading an item, reading the count and appending. Each delegate receives the derived array
 * instance, obtained by casting this through object, so subclasses can reach their own state, such
 * as the wrapped interface that the three-parameter subclass exposes through Array. Enumeration
 * reads the count once, on the first MoveNext, and fetches items by index only when Current is
 * read. Clear, Contains, Remove and IsReadOnly throw NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Garvovex.IxroRa11
{

    public class IxroRaArray<TItem, TIxroRaArrayType> : ICollection<TItem>
        where TIxroRaArrayType : IxroRaArray<TItem, TIxroRaArrayType>
    {

        private readonly Func<TIxroRaArrayType, int, TItem> _getItem;
        private readonly Func<TIxroRaArrayType, int> _getCount;
        private readonly Action<TIxroRaArrayType, TItem> _add;

        private class Enumerator : IEnumerator<TItem>
        {
            private IxroRaArray<TItem, TIxroRaArrayType> _ixroRaArray;

            private int _index;
            /// <summary>
            /// Null until the first MoveNext, which reads Count once and keeps it, so items added
            /// during enumeration are not visited; Reset clears it again.
            /// </summary>
            private int? _count;
            private TItem _current;
            private bool _readCurrent;

            public Enumerator(IxroRaArray<TItem, TIxroRaArrayType> ixroRaArray)
            {
                _ixroRaArray = ixroRaArray;
                Reset();
            }

            /// <summary>
            /// Disposing clears the position and cached count, then releases the reference to the
            /// array.
            /// </summary>
            public void Dispose()
            {
                Reset();
                _ixroRaArray = null;
            }

            public bool MoveNext()
            {
                _readCurrent = true;
                return ++_index < (_count ?? (_count = _ixroRaArray.Count));
            }

            public void Reset()
            {
                _index = -1;
                _count = null;
                _current = default(TItem);
                _readCurrent = true;
            }

            public TItem Current
            {
                get
                {
                    // Throws before the first MoveNext, while the index is -1, and after MoveNext
                    // has passed the last item, where the index equals the cached count.
                    if (_index < 0 || _index >= _count)
                    {
                        throw new InvalidOperationException();
                    }

                    return _readCurrent ? _current = _ixroRaArray[_index] : _current;
                }
            }

            object IEnumerator.Current => Current;
        }

        public IxroRaArray(Func<TIxroRaArrayType, int, TItem> getItem, Func<TIxroRaArrayType, int> getCount, Action<TIxroRaArrayType, TItem> add)
        {
            _getItem = getItem;
            _getCount = getCount;
            _add = add;
        }

        public IEnumerator<TItem> GetEnumerator()
        {
            return new Enumerator(this);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(TItem item)
        {
            // Casting through object is needed for the self-referencing generic; the constraint
            // guarantees that this is a TIxroRaArrayType.
            _add((TIxroRaArrayType)(object)this, item);
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        public bool Contains(TItem item)
        {
            throw new NotSupportedException();
        }

        public void CopyTo(TItem[] array, int arrayIndex)
        {
            // Copies every item, in order, into the target array starting at arrayIndex.
            // For example, with arrayIndex 2 and three items, items 0, 1 and 2 are copied into
            // slots 2, 3 and 4.
            var count = Count;
            for (var index = 0; index < count; index++)
            {
                array[arrayIndex + index] = this[index];
            }
        }

        public bool Remove(TItem item)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Each read calls the count delegate afresh; nothing is cached here, unlike in the
        /// enumerator.
        /// </summary>
        public int Count => _getCount((TIxroRaArrayType)(object)this);

        public bool IsReadOnly => throw new NotSupportedException();

        public TItem this[int index] => _getItem((TIxroRaArrayType)(object)this, index);

        /// <summary>
        /// Appends one item at a time through Add, so every item passes through the add delegate in
        /// input order.
        /// </summary>
        public void AddRange(IEnumerable<TItem> items)
        {
            foreach (var item in items)
            {
                Add(item);
            }
        }
    }

    /// <summary>
    /// Adds storage for a wrapped interface object that the delegates can reach through Array on
    /// the derived instance they receive.
    /// </summary>
    public class IxroRaArray<TItem, TIxroRaArrayType, TIxroRaArrayInterface> : IxroRaArray<TItem, TIxroRaArrayType>
        where TIxroRaArrayType : IxroRaArray<TItem, TIxroRaArrayType, TIxroRaArrayInterface>
    {
        private readonly TIxroRaArrayInterface _ixroraArray;

        public IxroRaArray(TIxroRaArrayInterface ixroraArray, Func<TIxroRaArrayType, int, TItem> getItem, Func<TIxroRaArrayType, int> getCount, Action<TIxroRaArrayType, TItem> add)
            : base(getItem, getCount, add)
        {
            _ixroraArray = ixroraArray;
        }

        internal TIxroRaArrayInterface Array => _ixroraArray;
    }

}
