// Stands in for DotNetOpenAuth.Core: DotNetOpenAuth.Messaging's AddRange extension and the
// DotNetOpenAuth.Messaging.Bindings in-memory crypto key and nonce store.
using System;
using System.Collections.Generic;

namespace DotNetOpenAuth.Messaging
{
    public static class MessagingUtilities
    {
        /// <summary>Adds every item of the sequence to the collection.</summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> values)
        {
            if (collection == null) throw new ArgumentNullException(nameof(collection));
            if (values == null) throw new ArgumentNullException(nameof(values));
            foreach (var value in values)
                collection.Add(value);
        }
    }
}

namespace DotNetOpenAuth.Messaging.Bindings
{
    /// <summary>A store of crypto keys and nonces.</summary>
    public interface ICryptoKeyAndNonceStore
    {
    }

    /// <summary>Keeps crypto keys and nonces in this process's memory.</summary>
    public class MemoryCryptoKeyAndNonceStore : ICryptoKeyAndNonceStore
    {
    }
}
