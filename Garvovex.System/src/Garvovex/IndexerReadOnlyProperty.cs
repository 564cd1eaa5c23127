/*
 * Read-only counterparts of IndexerProperty: each indexer read calls a supplied delegate, checked
 * for null in the constructor. The two-index class offers one indexer per index type, so the
 * argument's type chooses which delegate runs, for example an int position or a string key mapped
 * to the same values.
 */
using System;

namespace Garvovex
{
    public sealed class IndexerReadOnlyProperty<TIndex, TValue>
    {
        private readonly Func<TIndex, TValue> _get;

        public IndexerReadOnlyProperty(Func<TIndex, TValue> @get)
        {
            if (@get == null)
            {
                throw new ArgumentNullException("get");
            }
            _get = @get;
        }

        public TValue this[TIndex index]
        {
            get { return _get(index); }
        }
    }

    public sealed class IndexerReadOnlyProperty<TIndex1, TIndex2, TValue>
    {
        private readonly Func<TIndex1, TValue> _get1;
        private readonly Func<TIndex2, TValue> _get2;

        public IndexerReadOnlyProperty(Func<TIndex1, TValue> get1, Func<TIndex2, TValue> get2)
        {
            if (get1 == null)
            {
                throw new ArgumentNullException("get1");
            }
            if (get2 == null)
            {
                throw new ArgumentNullException("get2");
            }
            _get1 = get1;
            _get2 = get2;
        }

        public TValue this[TIndex1 index]
        {
            get { return _get1(index); }
        }

        public TValue this[TIndex2 index]
        {
            get { return _get2(index); }
        }
    }
}
