/*
 * An item with a Guid key and a lifetime, the type IDbCache stores.
 */
using System;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface ICacheItem
    {
		Guid CacheKey { get; }
        TimeSpan ExpireAfter { get; }
    }
}
