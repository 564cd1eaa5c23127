/*
 * Exposes a getter and setter pair as an indexer, so a property can be indexed like a collection
 * while each read and write calls the delegates. Both are required; null throws
 * ArgumentNullException in the constructor.
 */
using System;

namespace Garvovex
{
    public class IndexerProperty<TIndex, TValue>
    {
        private readonly Func<TIndex, TValue> _get;
        private readonly Action<TIndex, TValue> _set;

        public IndexerProperty(Func<TIndex, TValue> @get, Action<TIndex, TValue> @set)
        {
            if (@get == null)
            {
                throw new ArgumentNullException("get");
            }
            if (@set == null)
            {
                throw new ArgumentNullException("set");
            }
            _get = @get;
            _set = @set;
        }

        public TValue this[TIndex index]
        {
            get { return _get(index); }
            set { _set(index, value); }
        }
    }
}
