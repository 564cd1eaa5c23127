/*
 * Describes a Guid-keyed cache. Put returns the key that Get and Delete later take, and the type
 * constraint requires every stored item to expose IsExpired.
 */
using System;

namespace Garvovex.JaldaRex.Repo.Service.Designer
{
    public interface IDictionaryCacheItem
    {
        bool IsExpired { get; }
    }

    public interface IDictionaryCache<T> where T : class, IDictionaryCacheItem
    {
        Guid Put(T item);
        T Get(Guid cacheKey);
        void Delete(Guid cacheKey);
        void DeleteExpired();
    }
}
