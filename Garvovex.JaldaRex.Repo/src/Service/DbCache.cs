/*
 * Stores typed items as JSON through CacheStoreService. Each entry is keyed by the item's CacheKey
 * and typed by T, and it expires ExpireAfter from the current UTC time.
 */
using Newtonsoft.Json;
using System;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class DbCache<T> : IDbCache<T> where T : class, ICacheItem
    {
        private readonly CacheStoreService _store;

        public DbCache( CacheStoreService store )
        {
            _store = store;
        }

        public void Put( T request )
        {
            // The expiry is absolute UTC, computed when Put runs. For example, an ExpireAfter of
            // ten minutes sets it to now plus ten minutes.
            _store.Put( request.CacheKey, JsonConvert.SerializeObject( request ), typeof(T), DateTime.UtcNow.Add( request.ExpireAfter ) );
        }

        public void Delete( Guid id )
        {
            // Deletes by id only; the type is not checked here.
            _store.Delete( id );
        }

        public T Get( Guid id )
        {
            var itemType = typeof(T);
            // Deserializes only when the store reports an entry for this id and type T. Otherwise
            // it returns null instead of reading.
            return _store.Contains( id, itemType ) ? JsonConvert.DeserializeObject<T>( _store.Get( id ) ) : null;
        }
    }
}
