/*
 * Keeps items in memory under random Guid keys, and every operation takes the same lock. Put
 * creates the key, Get returns null for an unknown key, and DeleteExpired removes every item whose
 * IsExpired is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garvovex.JaldaRex.Repo.Service.Designer {
    public class DictionaryCache<T> : IDictionaryCache<T> where T : class, IDictionaryCacheItem {
        private readonly object _lock = new object();

        readonly Dictionary<Guid, T> _store;

        public DictionaryCache() {
            this._store = new Dictionary<Guid, T>();
        }

        public Guid Put(T item) {
            lock(_lock) {
                // A fresh random Guid is used as the key, so Add does not meet an existing key in
                // practice.
                Guid key = Guid.NewGuid();
                _store.Add(key, item);
                return key;
            }
        }

        public void Delete(Guid cacheKey) {
            lock(_lock) {
                _store.Remove(cacheKey);
            }
        }

        public void DeleteExpired() {
            lock(_lock) {
                // Expired keys are copied to a list first, because removing entries while
                // enumerating the dictionary would throw. Delete takes the same lock again, which
                // the owning thread is allowed to do.
                List<Guid> expiredKeys = _store.Where(i => i.Value.IsExpired).Select(s => s.Key).ToList();
                expiredKeys.ForEach(Delete);
            }
        }

        public T Get(Guid cacheKey) {
            lock(_lock) {
                T value;
                if(_store.TryGetValue(cacheKey, out value) == false) {
                    return null;
                }

                return value;
            }
        }
    }
}
