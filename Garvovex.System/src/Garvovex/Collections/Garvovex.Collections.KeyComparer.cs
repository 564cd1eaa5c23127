using System;
using System.Collections.Generic;

namespace Garvovex.Collections
{
    /// <summary>
    /// Constructs a <see cref="Comparer{T}"/> based on a key extraction function.
    /// </summary>
    public static class KeyComparer
    {
        /// <summary>
        /// Constructs a <see cref="Comparer{T}"/> based on a key extraction function.
        /// </summary>
        /// <typeparam name="TCi">Key type.</typeparam>
        /// <typeparam name="TCo">Type being compared.</typeparam>
        /// <param name="keyExtractor">A function by which objects are compared.</param>
        /// <returns>The comparer object.</returns>
        public static IComparer<TCo> Construct<TCi, TCo>(Func<TCo, TCi> keyExtractor)
        {
            // The selector is not checked for null here, so a null selector only fails later, when
            // Compare is called.
            return new KeyComparerImpl<TCi, TCo>(keyExtractor);
        }

        private class KeyComparerImpl<TI, TO> : Comparer<TO>
        {
            private readonly Func<TO, TI> _keyExtractor;
            /// <summary>
            /// Keys are ordered by their default comparer, so TCi must implement IComparable or
            /// IComparable&lt;T&gt;; otherwise Compare throws at run time.
            /// </summary>
            private readonly IComparer<TI> _comparer = Comparer<TI>.Default;

            public KeyComparerImpl(Func<TO, TI> keyExtractor)
            {
                _keyExtractor = keyExtractor;
            }

            public override int Compare(TO x, TO y)
            {
                // The selector is called on null items as well, so it must cope with null if the
                // compared sequence can hold nulls.
                return _comparer.Compare(_keyExtractor(x), _keyExtractor(y));
            }
        }
    }
}
