using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Garvovex.Collections
{
    /// <summary>
    /// Offers a structural equality comparer for dictionaries and provides it as standard singleton
    /// <see cref="Default"/>. The hash code is computed from up to 8 entries.
    /// </summary>
    [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1649:File name must match first type name", Justification = "Separate usage from type.")]
    public class DictionaryStructuralComparer : EqualityComparer<IDictionary>
    {
        /// <summary>
        /// Stores the singleton.
        /// </summary>
        private static volatile DictionaryStructuralComparer _default;

        /// <inheritdoc cref="System.Collections.Generic.EqualityComparer{T}.Equals(T,T)"/>
        public override bool Equals(IDictionary x, IDictionary y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            /* Check length */
            if (x.Count != y.Count)
            {
                return false;
            }

            /* Check that all keys are existent on both sides of the comparison */
            var allKeys = x.Keys.OfType<object>().Union(y.Keys.OfType<object>()).ToArray();
            if (allKeys.Length != x.Count || allKeys.Length != y.Count)
            {
                return false;
            }

            /* Check that the values are equal for each key */
            foreach (var key in allKeys)
            {
                var xVal = x[key];
                var yVal = y[key];
                // Values are compared with object equality, so nested collections must be the same
                // instance or override Equals to count as equal.
                if (!EqualityComparer<object>.Default.Equals(xVal, yVal))
                {
                    return false;
                }
            }

            return true;
        }

        /// <inheritdoc cref="System.Collections.Generic.EqualityComparer{T}.GetHashCode(T)"/>
        public override int GetHashCode(IDictionary obj)
        {
            if (obj == null)
            {
                return 0;
            }

            const int Salt = 7;
            const int PrimeMult1 = 31;
            const int PrimeMult2 = 17;
            const int SubsetMax = 8;

            /* A hash code is computed for up to eight entries */
            var computeKeys = obj.Keys.OfType<object>().Sort().Take(SubsetMax);

            var hashCode = Salt;
            foreach (var key in computeKeys)
            {
                var keyHashCode = EqualityComparer<object>.Default.GetHashCode(key);
                var valHashCode = EqualityComparer<object>.Default.GetHashCode(obj[key]);
                // Each term is added, so the result does not depend on iteration order. In an
                // unchecked context overflow wraps, for example 7 + 31*k + 17*v.
                hashCode = hashCode + PrimeMult1 * keyHashCode + PrimeMult2 * valHashCode;
            }

            return hashCode;
        }

        /// <summary>
        /// Gets the default singleton.
        /// </summary>
        public static DictionaryStructuralComparer Default => _default ?? (_default = new DictionaryStructuralComparer());
    }
}
