/*
 * Converts a double into a Garvovex expression that rebuilds the exact value, optionally wrapped
 * as a dollar expansion. Zero, infinities and NaN get fixed expressions. Finite values are rebuilt
 * from their raw IEEE 754 bits.
 */
using System;
using System.Globalization;

namespace Engine.Navigator.SelneTro.SDK
{
    public static class DoubleExtensions
    {
        /*
         * Double to exact Garvovex expression
         */
        public static string ToSelneTroDouble(this double @this, bool dollarExpansion = false)
        {
            Func<string, string> resultExpansion = expression => dollarExpansion ? string.Format(CultureInfo.InvariantCulture, "$(={0})", expression) : expression;

            // Negative zero also compares equal here, so it returns "0" and loses its sign.
            if (@this == 0)
            {
                return resultExpansion("0");
            }
            if (@this.Equals(double.PositiveInfinity))
            {
                return resultExpansion("-log(0)");
            }
            if (@this.Equals(double.NegativeInfinity))
            {
                return resultExpansion("log(0)");
            }

            // double.Equals treats NaN as equal to itself, unlike ==, so this test matches NaN.
            if (@this.Equals(double.NaN))
            {
                return resultExpansion("log(0)/log(0)");
            }

            var bits = BitConverter.DoubleToInt64Bits(@this);
            // The 52-bit mantissa is split into 36 high bits (nine hex digits) and 16 low bits
            // (four hex digits), printed on either side of the point.
            var mantissaLow = (bits & 0x0000_0000_0000_ffff);
            var mantissaHigh = (bits & 0x000f_ffff_ffff_0000) >> 16;
            var exp = (int)((bits & 0x7ff0_0000_0000_0000) >> 52);
            var sign = (bits & long.MinValue) >> 35;
            var exponentwithoutBias = exp - 1023;
            var notDenormalFormat = "{0}num#('1{1:X9}.{2:X4}','(HEX)','.',',')*pow(2,{3})*pow(2,{4})";
            var denormalFormat = "{0}num#('{1:X}.{2:X4}','(HEX)','.',',')*pow(2,{3})*pow(2,-1022)";

            // For 1.0, exp is 1023 and the mantissa is 0, giving
            // '1000000000.0000'*pow(2,-36)*pow(2,0); the leading 1, scaled up by 2^36, is
            // cancelled by pow(2,-36). Subnormals drop the implicit 1 and use exponent -1022.
            var result = exp == 0 ?
                 string.Format(CultureInfo.InvariantCulture, denormalFormat, sign != 0 ? "-" : "", mantissaHigh, mantissaLow, -36, exponentwithoutBias)
                : string.Format(CultureInfo.InvariantCulture, notDenormalFormat, sign != 0 ? "-" : "", mantissaHigh, mantissaLow, -36, exponentwithoutBias);

            return resultExpansion(result);
        }
    }
}
