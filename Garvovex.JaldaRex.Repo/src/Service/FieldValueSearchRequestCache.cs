/*
 * Gives FieldValueSearchRequest items the JSON cache behaviour of DbCache, with no changes.
 */
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class FieldValueSearchRequestCache: DbCache<FieldValueSearchRequest>
    {
        public FieldValueSearchRequestCache( CacheStoreService store ) : base( store )
        {
        }
    }
}
