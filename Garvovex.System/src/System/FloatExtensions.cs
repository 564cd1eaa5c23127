using System;

namespace System
{
    /// <summary>
    ///     Contains extension methods for comparing <see cref="System.Single" /> values.
    /// </summary>
    public static class FloatExtensions
    {
        /// <summary>
        ///     The fuzz factor
        /// </summary>
        private const int FuzzFactor = 1000;

        /// <summary>
        ///     The float resolution
        /// </summary>
        private const float FloatResolution = 0.0001f;

        /// <summary>
        ///     The less than value
        /// </summary>
        private const int LessThanValue = -1;

        /// <summary>
        ///     The equals value
        /// </summary>
        private const int EqualsValue = 0;

        /// <summary>
        ///     The greater than value
        /// </summary>
        private const int GreaterThanValue = 1;

        /// <summary>
        ///     Compares to.
        /// </summary>
        /// <param name="this">The this.</param>
        /// <param name="value">The value.</param>
        /// <param name="epsilon">The epsilon.</param>
        /// <returns></returns>
        public static int CompareTo(this float @this, float value, float? epsilon)
        {
            // A value within tolerance counts as equal before ordering is checked. The result is
            // therefore not a strict total order, since ties are not transitive.
            if (@this.EqualsTo(value, epsilon)) return EqualsValue;

            // When either value is NaN, "<" is false, so the result is GreaterThanValue.
            return @this < value ? LessThanValue : GreaterThanValue;
        }

        /// <summary>
        ///     Equalses the specified <see cref="System.Single" />.
        /// </summary>
        /// <param name="this">The this.</param>
        /// <param name="value">The value.</param>
        /// <param name="epsilon">The epsilon.</param>
        /// <returns></returns>
        public static bool EqualsTo(this float @this, float value, float? epsilon)
        {
            // A null or zero epsilon is replaced by a relative tolerance of 0.01% of the smaller
            // magnitude, never below 0.0001. For example, for 5000 and 5000.4 the tolerance is
            // 0.5, so they are equal.
            if ((epsilon ?? 0) == 0)
            {
                var min = Math.Min(Math.Abs(@this), Math.Abs(value));
                epsilon = Math.Max(min * FloatResolution, FloatResolution);
            }

            float num;
            if (@this > value)
            {
                num = @this - value;
                // A null epsilon cannot reach here after the default above, so the null check
                // never changes the result.
                return num <= epsilon && epsilon != null;
            }

            num = value - @this;
            // NaN fails every comparison, so NaN is never equal to anything, including itself.
            return num <= epsilon && epsilon != null;
        }

        /// <summary>
        ///     Bits the equals.
        /// </summary>
        /// <param name="this">The this.</param>
        /// <param name="value">The value.</param>
        /// <param name="differentBits">The different bits.</param>
        /// <returns></returns>
        public static bool BitEquals(this float @this, float value, int differentBits)
        {
            // Works on raw IEEE 754 bit patterns, with the sign bit in bit 31.
            var ai = @this.ToInt32Bits();
            var bi = value.ToInt32Bits();

            // With opposite signs, only an exact == match counts. That covers +0 and -0.
            if (ai >> 31 != bi >> 31)
                return @this == value;

            var dif = ai ^ bi;
            // The low differentBits bits are ignored. For example, a value of 4 masks out the
            // lowest 4 mantissa bits. Zero compares all bits, and values above 31 ignore every
            // bit. Values of 32 or more, or negative values, would otherwise feed undefined shift
            // counts.
            var msk = differentBits == 0 ? -1 : differentBits > 31 ? 0 : ~((1 << differentBits) - 1);
            return (dif & msk) == 0;
        }

        /// <summary>
        ///     To the int32 bits.
        /// </summary>
        /// <param name="this">The this.</param>
        /// <returns></returns>
        public static int ToInt32Bits(this float @this)
        {
            // Goes through a byte array, so the result uses the platform's byte order at both
            // ends.
            return BitConverter.ToInt32(BitConverter.GetBytes(@this), 0);
        }
    }
}
