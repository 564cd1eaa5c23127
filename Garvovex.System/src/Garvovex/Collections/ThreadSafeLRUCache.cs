/*
 * Keeps object-keyed entries that are dropped once they go unused for longer than a fixed number
 * of milliseconds; size is never capped. A concurrent dictionary maps each key to a node in a
 * linked list ordered from most to least recently used. Most public members first run
 * DiscardDeathItems, which unlinks expired nodes from the tail and then removes their keys. All
 * list changes happen under a monitor on the list. A node whose List is null has already been
 * unlinked, so readers treat its key as absent.
 */
namespace Garvovex.Collections
{
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;

    public class ThreadSafeLRUCache : IDictionary<object, object>
    {
        /// <summary>
        /// Monotonic clock whose ElapsedMilliseconds supplies every usage time, so times only
        /// compare within one instance.
        /// </summary>
        private readonly Stopwatch _currentTime = Stopwatch.StartNew();

        /// <summary>
        /// A key can briefly map to an unlinked node after expiry; TryGetValue and Add check
        /// node.List to detect this.
        /// </summary>
        private readonly ConcurrentDictionary<object, LinkedListNode<LRUItem>> _items =
            new ConcurrentDictionary<object, LinkedListNode<LRUItem>>();

        /// <summary>
        /// The front holds the newest usage time, so the tail always expires first; this order lets
        /// the expiry scan stop at the first live node.
        /// </summary>
        private readonly LinkedList<LRUItem> _lruQueue = new LinkedList<LRUItem>();

        /// <summary>
        /// Idle limit in milliseconds; an entry expires only when its idle time is strictly
        /// greater.
        /// </summary>
        private readonly int _ttl;

        /// <summary>
        /// Cached usage time of the tail, or null when the list is empty; read without the lock so
        /// DiscardDeathItems can return early.
        /// </summary>
        private long? _oldestUsageTime;

        public ThreadSafeLRUCache(int ttl) => _ttl = ttl;

        public int Count
        {
            get
            {
                DiscardDeathItems();

                return _items.Count;
            }
        }

        public bool IsReadOnly => false;

        public bool ContainsKey(object key) => Contains(key, null, false);

        public void Add(object key, object value) => Add(key, value, true);

        public bool Remove(object key) => Remove(key, null, false);

        public bool TryGetValue(object key, out object value)
        {
            DiscardDeathItems();

            // Lock-free first check; List null means expiry already unlinked the node even though
            // its dictionary entry may remain.
            if (!(_items.TryGetValue(key, out var item) && item.List != null))
            {
                value = null;

                return false;
            }

            var lockTaken = false;

            try
            {
                System.Threading.Monitor.Enter(_lruQueue, ref lockTaken);

                // Checked again under the lock because another thread may have unlinked the node
                // after the first check.
                if (item.List == null)
                {
                    value = null;

                    return false;
                }

                _lruQueue.Remove(item);
                _lruQueue.AddFirst(item);

                // Reading renews the entry: with ttl 1000, an item stored at 500 and read at 1200
                // now lasts until just after 2200.
                item.Value.UsageTime = _currentTime.ElapsedMilliseconds;
                // The read node may have been the tail, so the cached oldest time must be taken
                // again.
                _oldestUsageTime = _lruQueue.Last.Value.UsageTime;
                value = item.Value.Value;

                return true;
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lruQueue);
                }
            }
        }

        public bool TryGetValue<TKey, TValue>(TKey key, out TValue value)
        {
            // A stored null passes only when TValue is a class; for int? IsClass is false, so a
            // stored null gives false.
            var success = TryGetValue(key, out var valueObject)
                          && (valueObject is TValue || valueObject == null && typeof(TValue).IsClass);

            if (!success)
            {
                value = default(TValue);

                return false;
            }

            value = (TValue) valueObject;

            return true;
        }

        public object this[object key]
        {
            // Missing, expired and stored-null entries all read as null here.
            get => TryGetValue(key, out var value) ? value : null;
            // Unlike Add, the setter replaces a live key instead of throwing.
            set => Add(key, value, false);
        }

        public ICollection<object> Keys
        {
            get
            {
                DiscardDeathItems();

                return _items.Keys;
            }
        }

        public ICollection<object> Values
        {
            get
            {
                DiscardDeathItems();

                // Values are copied into a new list, so later changes to the cache do not show in
                // the result.
                return _items.Values.Select(i => i.Value.Value).ToList();
            }
        }

        private void DiscardDeathItems()
        {
            var oldestUsageTime = _oldestUsageTime;

            if (oldestUsageTime == null)
            {
                return;
            }

            var currentTime = _currentTime.ElapsedMilliseconds;

            // With ttl 1000 and an oldest time of 2000, nothing is scanned at 3000; the scan
            // starts from 3001 on.
            if (currentTime - oldestUsageTime.Value <= _ttl)
            {
                return;
            }

            var items = new List<LinkedListNode<LRUItem>>();
            LinkedListNode<LRUItem> current;
            var lockTaken = false;

            try
            {
                System.Threading.Monitor.Enter(_lruQueue, ref lockTaken);

                current = _lruQueue.Last;

                while (current != null && currentTime - current.Value.UsageTime > _ttl)
                {
                    items.Add(current);
                    _lruQueue.Remove(current);
                    current = _lruQueue.Last;
                }

                // Becomes null once every node has expired.
                _oldestUsageTime = current?.Value.UsageTime;
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lruQueue);
                }
            }

            // The key-value Remove deletes a key only while it still maps to this exact node, so a
            // node added meanwhile under the same key survives.
            foreach (var item in items)
            {
                ((ICollection<KeyValuePair<object, LinkedListNode<LRUItem>>>) _items).Remove(
                    new KeyValuePair<object, LinkedListNode<LRUItem>>(item.Value.Key, item));
            }
        }

        private LRUItem[] GetArray()
        {
            var lockTaken = false;

            LRUItem[] result;

            try
            {
                System.Threading.Monitor.Enter(_lruQueue, ref lockTaken);

                // Monitor is re-entrant, so the nested lock in DiscardDeathItems works while this
                // one is held; the snapshot then holds only live items, newest first.
                DiscardDeathItems();

                result = _lruQueue.ToArray();
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lruQueue);
                }
            }

            return result;
        }

        private bool Contains(object key, object value, bool checkValue)
        {
            DiscardDeathItems();

            // Neither branch checks node.List, so an unlinked node that is still in the dictionary
            // counts as present.
            return !checkValue
                   ? _items.ContainsKey(key)
                   : _items.TryGetValue(key, out var item) && Equals(value, item.Value.Value);
        }

        private bool Remove(object key, object value, bool checkValue)
        {
            DiscardDeathItems();

            LinkedListNode<LRUItem> v;
            var success = checkValue
                          ? _items.TryGetValue(key, out v) && Equals(value, v.Value.Value)
                                                           && _items.TryRemove(key, out v)
                          : _items.TryRemove(key, out v);

            if (!success)
            {
                return false;
            }

            var lockTaken = false;

            try
            {
                System.Threading.Monitor.Enter(_lruQueue, ref lockTaken);

                // The node was unlinked by expiry after the dictionary removal, so the call
                // reports false.
                if (v.List == null)
                {
                    return false;
                }

                _lruQueue.Remove(v);
                // The cast to long? gives both branches of the conditional one type, so null can
                // be stored.
                _oldestUsageTime = _lruQueue.Count > 0 ? _lruQueue.Last.Value.UsageTime as long? : null;

                return true;
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lruQueue);
                }
            }
        }

        private void Add(object key, object value, bool throwIfFound)
        {
            DiscardDeathItems();

            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            var lockTaken = false;

            try
            {
                // The lock covers AddOrUpdate so the update delegate can unlink the old node from
                // the list.
                System.Threading.Monitor.Enter(_lruQueue, ref lockTaken);

                var v = _items.AddOrUpdate(
                    key,
                    k => new LinkedListNode<LRUItem>(
                        new LRUItem(k, value, _currentTime.ElapsedMilliseconds)),
                    (k, v1) =>
                    {
                        // A key whose node already expired counts as new, so Add does not throw
                        // for it.
                        if (v1.List == null)
                        {
                            return new LinkedListNode<LRUItem>(
                                new LRUItem(k, value, _currentTime.ElapsedMilliseconds));
                        }

                        if (throwIfFound)
                        {
                            throw new ArgumentException("Duplicate key");
                        }

                        // The old node is unlinked here; the fresh node returned below replaces it
                        // in the dictionary.
                        _lruQueue.Remove(v1);

                        return new LinkedListNode<LRUItem>(
                            new LRUItem(k, value, _currentTime.ElapsedMilliseconds));
                    });

                // Both factories return a fresh node, so v is never already in a list when it is
                // inserted.
                _lruQueue.AddFirst(v);

                _oldestUsageTime = _lruQueue.Last.Value.UsageTime;
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lruQueue);
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => ((IEnumerable<KeyValuePair<object, object>>) this).GetEnumerator();

        /// <summary>
        /// Enumerates a snapshot taken by GetArray, newest first; changes made during enumeration
        /// do not show.
        /// </summary>
        IEnumerator<KeyValuePair<object, object>> IEnumerable<KeyValuePair<object, object>>.GetEnumerator() =>
            GetArray().Select(lrui => new KeyValuePair<object, object>(lrui.Key, lrui.Value)).GetEnumerator();

        void ICollection<KeyValuePair<object, object>>.Add(KeyValuePair<object, object> item) =>
            Add(item.Key, item.Value);

        /// <summary>
        /// Skips the expiry pass, since everything is dropped anyway.
        /// </summary>
        public void Clear()
        {
            var lockTaken = false;

            try
            {
                System.Threading.Monitor.Enter(_lruQueue, ref lockTaken);

                _lruQueue.Clear();
                _items.Clear();
                _oldestUsageTime = null;
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(_lruQueue);
                }
            }
        }

        bool ICollection<KeyValuePair<object, object>>.Contains(KeyValuePair<object, object> item) =>
            Contains(item.Key, item.Value, true);

        /// <summary>
        /// Copies the snapshot in recency order; List.CopyTo throws when the array is too small
        /// from arrayIndex.
        /// </summary>
        void ICollection<KeyValuePair<object, object>>.CopyTo(KeyValuePair<object, object>[] array, int arrayIndex) =>
            GetArray().Select(lrui => new KeyValuePair<object, object>(lrui.Key, lrui.Value)).ToList().CopyTo(array,
                arrayIndex);

        bool ICollection<KeyValuePair<object, object>>.Remove(KeyValuePair<object, object> item) =>
            Remove(item.Key, item.Value, true);

        /// <summary>
        /// Keeps the key so expiry can remove the dictionary entry; UsageTime is mutable because
        /// reads refresh it.
        /// </summary>
        private class LRUItem
        {
            public readonly object Key;

            public readonly object Value;

            public long UsageTime;

            public LRUItem(object key, object value, long usageTimeMilliseconds)
            {
                Key = key;
                Value = value;
                UsageTime = usageTimeMilliseconds;
            }
        }
    }
}
