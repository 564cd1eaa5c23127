/*
 * Exposes a structural comparer and a structural equality comparer, and picks the equality
 * comparer once. It uses the framework's comparer when Garvovex.EnvironmentEx.TrueVersion is 4.6
 * or later, and the nested StructuralEqualityComparerEx otherwise. The nested comparer recurses by
 * passing itself down and hashes arrays from at most their last eight elements.
 */
using System;
using System.Collections;

namespace System.Collections
{
    public static class StructuralComparisonsEx
    {
        private static volatile IEqualityComparer _structuralEqualityComparer;

        public static IComparer StructuralComparer
        {
            get
            {
                return StructuralComparisons.StructuralComparer;
            }
        }

        public static IEqualityComparer StructuralEqualityComparer
        {
            get
            {
                // The field is read once into a local, so the check and the return see the same
                // value. Concurrent first calls can each build a comparer, and the last write is
                // kept.
                var comparer = _structuralEqualityComparer;

                if (comparer != null)
                {
                    return comparer;
                }

                if (Garvovex.EnvironmentEx.TrueVersion >= new Version(4, 6))
                    comparer = StructuralComparisons.StructuralEqualityComparer;
                else
                    comparer = new StructuralEqualityComparerEx();

                _structuralEqualityComparer = comparer;

                return comparer;
            }
        }

        [Serializable]
        private class StructuralEqualityComparerEx : IEqualityComparer
        {
            bool IEqualityComparer.Equals(object x, object y)
            {
                if (x == null)
                {
                    return y == null;
                }

                var structuralEquatable = x as IStructuralEquatable;
                if (structuralEquatable != null)
                {
                    // Passing this makes nested elements compare by these same rules.
                    return structuralEquatable.Equals(y, this);
                }

                return y != null && x.Equals(y);
            }

            int IEqualityComparer.GetHashCode(object obj)
            {
                if (obj == null) return 0;

                // Arrays are tested before IStructuralEquatable, which they also implement, so
                // they take the bounded hash below.
                var array = obj as Array;

                if (array != null)
                {
                    return ArrayGetHashCode(array, this);
                }

                var structuralEquatable = obj as IStructuralEquatable;

                if (structuralEquatable == null)
                {
                    return obj.GetHashCode();
                }

                else
                {
                    return structuralEquatable.GetHashCode(this);
                }
            }

            private static int CombineHashCodes(int h1, int h2)
            {
                // Computes h1*33 XOR h2. Example, h1=1, h2=2 gives 33^2 = 35.
                return ((h1 << 5) + h1) ^ h2;
            }

            private static int ArrayGetHashCode(Array array, IEqualityComparer comparer)
            {
                var result = 0;

                // Only the last eight elements feed the hash. A 10-element array hashes indices 2
                // to 9, while a 5-element array hashes all of its elements.
                for (var i = (array.Length >= 8 ? (array.Length - 8) : 0); i < array.Length; i++)
                {
                    result = CombineHashCodes(result, comparer.GetHashCode(array.GetValue(i)));
                }

                return result;
            }
        }
    }
}
