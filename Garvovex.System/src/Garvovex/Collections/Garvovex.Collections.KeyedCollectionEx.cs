using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Garvovex.Collections
{
    /// <summary>
    /// Extends <see cref="KeyedCollection{TKey,TItem}"/> to additionally implement
    /// <see cref="IReadOnlyKeyedCollectionEx{TKey,TItem}"/>.
    /// </summary>
    /// <typeparam name="TKey">Type of the keys in the collection.</typeparam>
    /// <typeparam name="TItem">Type of the items in the collection.</typeparam>
    public class KeyedCollectionEx<TKey, TItem> : KeyedCollection<TKey, TItem>, IReadOnlyKeyedCollectionEx<TKey, TItem>
    {
        /// <summary>
        /// Holds the key selector that the base class calls through GetKeyForItem; it is set once
        /// in every constructor and is never null.
        /// </summary>
        private readonly Func<TItem, TKey> _getKeyFunc;

        /// <summary>
        /// Construct the collection.
        /// </summary>
        /// <param name="getKeyFunc">A function that returns the key from a specified item.</param>
        /// <exception cref="ArgumentNullException"><paramref name="getKeyFunc"/> is <see langword="null"/>.</exception>
        public KeyedCollectionEx(Func<TItem, TKey> getKeyFunc)
        {
            // The check runs after the base constructor has already taken the comparer, so a null
            // selector fails here before any item can be added.
            if (getKeyFunc == null)
            {
                throw new ArgumentNullException(nameof(getKeyFunc));
            }

            _getKeyFunc = getKeyFunc;
        }

        /// <summary>
        /// Construct the collection.
        /// </summary>
        /// <param name="getKeyFunc">A function that returns the key from a specified item.</param>
        /// <param name="comparer">Equality comparer to use when comparing keys.</param>
        /// <exception cref="ArgumentNullException"><paramref name="getKeyFunc"/> is <see langword="null"/>.</exception>
        public KeyedCollectionEx(Func<TItem, TKey> getKeyFunc, IEqualityComparer<TKey> comparer)
            : base(comparer)
        {
            // A null comparer is passed straight to the base class, which handles it; only the
            // selector is validated here.
            if (getKeyFunc == null)
            {
                throw new ArgumentNullException(nameof(getKeyFunc));
            }

            _getKeyFunc = getKeyFunc;
        }

        /// <summary>
        /// Construct the collection.
        /// </summary>
        /// <param name="getKeyFunc">A function that returns the key from a specified item.</param>
        /// <param name="comparer">Equality comparer to use when comparing keys.</param>
        /// <param name="dictionaryCreationThreshold">Number of members after which to switch from list to dictionary
        /// indexed lookup.</param>
        /// <exception cref="ArgumentNullException"><paramref name="getKeyFunc"/> is <see langword="null"/>.</exception>
        public KeyedCollectionEx(Func<TItem, TKey> getKeyFunc, IEqualityComparer<TKey> comparer, int dictionaryCreationThreshold)
            : base(comparer, dictionaryCreationThreshold)
        {
            // The threshold is handed to the base class unchanged; for example 0 builds the lookup
            // dictionary on the first add, and -1 never builds it.
            if (getKeyFunc == null)
            {
                throw new ArgumentNullException(nameof(getKeyFunc));
            }

            _getKeyFunc = getKeyFunc;
        }

        /// <inheritdoc cref="KeyedCollection{TKey,TItem}.GetKeyForItem"/>
        protected override TKey GetKeyForItem(TItem item)
        {
            // The selector should return the same key for an item for as long as the item is in
            // the collection, because stored keys are not recomputed when the item changes.
            return _getKeyFunc(item);
        }

        /// <inheritdoc cref="KeyedCollection{TKey,TItem}.this"/>
        TItem IReadOnlyKeyedCollection<TKey, TItem>.this[TKey key] => this[key];

        /// <inheritdoc cref="KeyedCollection{TKey,TItem}.Contains"/>
        bool IReadOnlyKeyedCollection<TKey, TItem>.Contains(TKey key)
        {
            // Forwards to the base key lookup, so read-only callers get the same comparer and
            // dictionary threshold as the rest of the collection.
            return Contains(key);
        }
    }
}
