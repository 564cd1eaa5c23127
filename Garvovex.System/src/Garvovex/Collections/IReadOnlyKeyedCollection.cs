using System.Collections.Generic;

namespace Garvovex.Collections
{
    /// <summary>
    /// Read-only view of a keyed collection: its items, and lookup by key.
    /// </summary>
    public interface IReadOnlyKeyedCollection<TKey, out TItem> : IReadOnlyCollection<TItem>
    {
        TItem this[TKey key] { get; }

        bool Contains(TKey key);
    }

    /// <summary>
    /// Read-only view of a keyed collection that also keeps its items in order.
    /// </summary>
    public interface IReadOnlyKeyedCollectionEx<TKey, TItem> : IReadOnlyKeyedCollection<TKey, TItem>, IReadOnlyList<TItem>
    {
        bool Contains(TItem item);

        int IndexOf(TItem item);
    }
}
