using System;
using System.Collections.Generic;

namespace Garvovex.Collections
{
    /// <summary>
    /// Constructs an <see cref="IEqualityComparer{T}"/> based on a key extraction function.
    /// </summary>
    public static class KeyEqualityComparer
    {
        /// <summary>
        /// Constructs a <see cref="IEqualityComparer{T}"/> based on a key extraction function.
        /// </summary>
        /// <typeparam name="TCi">Key type.</typeparam>
        /// <typeparam name="TCo">Type being compared.</typeparam>
        /// <param name="keyExtractor">A function by which objects are compared.</param>
        /// <returns>The comparer object.</returns>
        public static IEqualityComparer<TCo> Construct<TCi, TCo>(Func<TCo, TCi> keyExtractor)
        {
            // As with KeyComparer, a null selector is not rejected here and only fails on the
            // first Equals or GetHashCode call.
            return new KeyEqualityComparerImpl<TCi, TCo>(keyExtractor);
        }

        private class KeyEqualityComparerImpl<TI, TO> : EqualityComparer<TO>
        {
            private readonly Func<TO, TI> _keyExtractor;
            private readonly IEqualityComparer<TI> _comparer = EqualityComparer<TI>.Default;

            public KeyEqualityComparerImpl(Func<TO, TI> keyExtractor)
            {
                _keyExtractor = keyExtractor;
            }

            public override bool Equals(TO x, TO y)
            {
                // Two items are equal exactly when their keys are equal under the default key
                // comparer, so items with different contents but the same key match.
                return _comparer.Equals(_keyExtractor(x), _keyExtractor(y));
            }

            public override int GetHashCode(TO obj)
            {
                // The hash is taken from the same key that Equals uses, which keeps equal items in
                // the same hash bucket.
                return _comparer.GetHashCode(_keyExtractor(obj));
            }
        }
    }
}
