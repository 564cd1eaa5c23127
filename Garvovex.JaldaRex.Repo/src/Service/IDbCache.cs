/*
 * Stores, fetches and deletes ICacheItem reference types by their Guid key.
 */
using System;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface IDbCache<T> where T:class, ICacheItem
    {
        void Put(T request);
        T Get(Guid id);
        void Delete(Guid cacheKey);
    }
}
