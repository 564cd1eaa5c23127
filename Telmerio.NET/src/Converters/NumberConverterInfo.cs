/*
 * Holds editable separator, digit-count and currency-symbol settings in a private NumberFormatInfo
 * and serves that object as the format provider. Clone deep-copies it, and CloneTo copies the
 * seven settings onto any INumberConverterInfo.
 */
using System;
using System.Globalization;

namespace Telmerio.NET.Converters
{
    public class NumberConverterInfo : BaseConverterInfo, INumberConverterInfo
    {
        /// <summary>
        /// Starts as a new NumberFormatInfo, which carries invariant-culture values and can be
        /// written.
        /// </summary>
        private NumberFormatInfo numberInfo;

        private NumberConverterInfo(NumberFormatInfo FormatInfo)
            => numberInfo = FormatInfo;

        public NumberConverterInfo()
            : this(new NumberFormatInfo()) { }

        /// <summary>
        /// NumberFormatInfo.GetFormat returns itself for the NumberFormatInfo type and null for any
        /// other type.
        /// </summary>
        public override object GetFormat(Type formatType)
            => numberInfo.GetFormat(formatType);

        public int CurrencyDecimalDigits
        {
            get => numberInfo.CurrencyDecimalDigits;
            set => numberInfo.CurrencyDecimalDigits = value;
        }

        public string CurrencyDecimalSeparator
        {
            get => numberInfo.CurrencyDecimalSeparator;
            // String setters pass "" in place of null to NumberFormatInfo.
            set => numberInfo.CurrencyDecimalSeparator = value ?? "";
        }

        public string CurrencyGroupSeparator
        {
            get => numberInfo.CurrencyGroupSeparator;
            set => numberInfo.CurrencyGroupSeparator = value ?? "";
        }

        public string CurrencySymbol
        {
            get => numberInfo.CurrencySymbol;
            set => numberInfo.CurrencySymbol = value ?? "";
        }

        public int NumberDecimalDigits
        {
            get => numberInfo.NumberDecimalDigits;
            set => numberInfo.NumberDecimalDigits = value;
        }

        public string NumberDecimalSeparator
        {
            get => numberInfo.NumberDecimalSeparator;
            // Setting the number decimal separator also sets the percent one so the two stay
            // equal; the group separator below does the same.
            set => numberInfo.NumberDecimalSeparator = (numberInfo.PercentDecimalSeparator = value ?? "");
        }

        public string NumberGroupSeparator
        {
            get => numberInfo.NumberGroupSeparator;
            set => numberInfo.NumberGroupSeparator = (numberInfo.PercentGroupSeparator = value ?? "");
        }

        public string[] NativeDigits => numberInfo.NativeDigits;

        /// <summary>
        /// Copies the NumberFormatInfo, so changes to the clone leave this instance untouched.
        /// </summary>
        public INumberConverterInfo Clone()
           => new NumberConverterInfo((NumberFormatInfo)numberInfo.Clone());

        /// <summary>
        /// NativeDigits is read-only here and not copied; a NumberConverterInfo destination also
        /// has its percent separators follow the number ones.
        /// </summary>
        public void CloneTo(INumberConverterInfo Destination)
        {
            Destination.CurrencyDecimalDigits = CurrencyDecimalDigits;
            Destination.CurrencyDecimalSeparator = CurrencyDecimalSeparator;
            Destination.CurrencyGroupSeparator = CurrencyGroupSeparator;
            Destination.CurrencySymbol = CurrencySymbol;
            Destination.NumberDecimalDigits = NumberDecimalDigits;
            Destination.NumberDecimalSeparator = NumberDecimalSeparator;
            Destination.NumberGroupSeparator = NumberGroupSeparator;
        }
    }
}
