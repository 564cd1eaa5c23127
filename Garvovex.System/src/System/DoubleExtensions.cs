namespace System
{
    /// <summary>
    /// Provides a set of useful and safe extensions for <see cref="double"/> type.
    /// </summary>
    public static class DoubleExtensions
    {
        /// <summary>
        /// Zero epsilon is auto-scaled to the smaller magnitude times 1E-12, with 1E-12 as the
        /// floor. For example, 5000 and 5000.000000004 give epsilon 5E-9 and compare equal.
        /// </summary>
        private const int FuzzFactor = 1000;

        private const double DoubleResolution = 1E-12;

        private const int LessThanValue = -1;

        private const int EqualsValue = 0;

        private const int GreaterThanValue = 1;

        /// <summary>
        /// Compares current instance of <see cref="double"/> type with another with respecting of specified epsilon.
        /// </summary>
        public static int CompareTo(this double @this, double value, double? epsilon)
        {
            if (@this.EqualsTo(value, epsilon))
            {
                return EqualsValue;
            }

            return @this < value ? LessThanValue : GreaterThanValue;
        }

        /// <summary>
        /// Determines whether current instance of <see cref="double"/> type is equals to another with respecting of specified epsilon.
        /// </summary>
        public static bool EqualsTo(this double @this, double value, double? epsilon)
        {
            // A null or zero epsilon both select the auto-scaled tolerance.
            if (epsilon.GetValueOrDefault() == default(double))
            {
                epsilon = Math.Max(Math.Min(Math.Abs(@this), Math.Abs(value)) * DoubleResolution, DoubleResolution);
            }

            return @this > value ? @this - value <= epsilon : value - @this <= epsilon;
        }

        /// <summary>
        /// Determines whether current instance of <see cref="double"/> type is equals to another with respecting of specified count of different bits.
        /// </summary>
        public static bool BitEquals(this double @this, double value, int differentBits)
        {
            var x = BitConverter.DoubleToInt64Bits(@this);
            var y = BitConverter.DoubleToInt64Bits(value);

            // Different sign bits make the bit patterns incomparable, so only exact equality
            // counts; +0 and -0 are therefore equal.
            if (x >> 63 != y >> 63)
            {
                return @this == value;
            }

            var different = x ^ y;

            // Masks off the lowest differentBits bits. For example, 3 gives a mask ending in
            // ...11111000, so differences only in bits 0 to 2 are ignored. Zero compares all bits,
            // and over 63 ignores every bit.
            var mask = differentBits == 0
                ? -1
                : differentBits > 63
                    ? 0
                    : ~((1L << differentBits) - 1);

            return (different & mask) == 0;
        }

        /// <summary>
        /// Converts current instance of <see cref="double"/> type to a 64-bit signed number.
        /// </summary>
        public static long ToInt64Bits(this double @this) => BitConverter.DoubleToInt64Bits(@this);
    }
}
