/*
 * Parses localized number text into decimal, long or double by trying each candidate culture from
 * a converter-info object in turn. For each candidate, a FormatProviderInfo bundles digit
 * converters and three preparsers (number, currency, percent) that strip characters the culture
 * does not use. The stripped text goes to the framework TryParse, and the value is accepted only
 * if nothing was stripped or, when a format is given, if formatting the value again reproduces the
 * input. TryStringTo holds the shared flow: choose the settings, check the result cache, build the
 * providers, and return the first provider's success.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Linq;
using System.Collections.Generic;

namespace Telmerio.NET.Converters
{
    /// <summary>
    /// Enum for the kind of string scheme to use when formatting a floating point number
    /// </summary>
    [ComVisible(true)]
    [Guid("844727E4-488D-499C-B317-C54AE46C882F")]
    public enum ConversionKind
    {
        /// <summary>Decimal numbering (0.00)</summary>
        Number = 0,
        /// <summary>Formatting sign number as an amount of money ($0.00)</summary>
        Currency,
        /// <summary>Formatting number as a percentage</summary>
        Percentage
    }

    public class NumberConverter : MarshalByRefObject, INumberConverter
    {
        /// <summary>
        /// Default settings for calls that pass no converter info; a passed non-ConverterInfo
        /// implementation is applied to a clone, so this object is not changed by such calls.
        /// </summary>
        private ConverterInfo ConverterInfo = new ConverterInfo();
        /// <summary>
        /// Keyed by target type, text, format and the settings' hash code; the value keeps the
        /// success flag and the boxed result, so failures are cached too.
        /// </summary>
        private ConverterCache<Tuple<Type, string, string, int>, Tuple<bool, object>> resultCache
            = new ConverterCache<Tuple<Type, string, string, int>, Tuple<bool, object>>();

        public NumberConverter()
        {
        }

        /// <summary>
        /// Turns a format written with the culture's own separators into .NET custom-format syntax,
        /// where '.' is the decimal point and ',' the group separator. With decimal ',' and group
        /// '.', "#.##0,00" has ',' swapped for a GUID placeholder, then '.' becomes ',', then the
        /// placeholder becomes '.', giving "#,##0.00".
        /// </summary>
        private string CorrectFormatByCulture(string Format, FormatProviderInfo Info, ConversionKind Kind)
        {
            var formatInfo = (NumberFormatInfo)Info.FormatProvider.GetFormat(typeof(System.Globalization.NumberFormatInfo));
            // With the flag off, the format is taken to be .NET syntax already and is returned
            // unchanged.
            if (!FormatUseNativeSeparators)
                return Format;

            string toFormat;
            string toSeparator;

            switch (Kind)
            {
                case ConversionKind.Currency:
                    toFormat = formatInfo.CurrencyDecimalSeparator;
                    toSeparator = formatInfo.CurrencyGroupSeparator;
                    break;
                case ConversionKind.Percentage:
                    toFormat = formatInfo.PercentDecimalSeparator;
                    toSeparator = formatInfo.PercentGroupSeparator;
                    break;
                default:
                    toFormat = formatInfo.NumberDecimalSeparator;
                    toSeparator = formatInfo.NumberGroupSeparator;
                    break;
            }

            // Without a group separator only the decimal separator needs mapping, so no
            // placeholder is needed.
            if (String.IsNullOrEmpty(toSeparator))
                return Format.Replace(toFormat, ".");
            else
            {
                // The placeholder has any group-separator text replaced, so the middle Replace
                // cannot alter it; routing through it keeps the two replacements from clobbering
                // each other when each separator is the other's target.
                var fakeToSeparator = Guid.NewGuid().ToString().Replace(toSeparator, toFormat);
                return Format.Replace(toFormat, fakeToSeparator).Replace(toSeparator, ",").Replace(fakeToSeparator, ".");
            }
        }

        /// <summary>
        /// Everything needed to try one candidate culture: the provider, converters between ASCII
        /// and native digits, and one text preparser per conversion kind.
        /// </summary>
        private struct FormatProviderInfo
        {
            public IFormatProvider FormatProvider;
            public Func<string, string> ConvertTo;
            public Func<string, string> ConvertFrom;
            public TextParser NumberTextPreparser;
            public TextParser CurrencyTextPreparser;
            public TextParser PercentTextPreparser;

            internal static Func<string, string> GetDigitConverter(string[] fromDigits, string[] toDigits)
            {
                // Pairs the tables by index up to the shorter length, keyed on each string's first
                // character; repeated first characters in fromDigits make ToDictionary throw.
                var digitCouples = Enumerable.Range(0, Math.Min(fromDigits.Length, toDigits.Length)).ToDictionary(i => fromDigits[i][0], i => toDigits[i][0]);

                // Characters not in the table pass through, so in "12.5" the digits are mapped and
                // the '.' is kept.
                return (text) => text.Select(c => { char x; return (digitCouples.TryGetValue(c, out x) ? x : c); }).Aggregate(new StringBuilder(), (sb, e) => sb.Append(e)).ToString();
            }

            /// <summary>
            /// The source table is the invariant culture's digits "0" to "9", so this maps ASCII
            /// digits to national ones; the next method maps back.
            /// </summary>
            public static Func<string, string> GetConverterToNationalDigits(string[] NationalDigits)
                => GetDigitConverter(System.Globalization.CultureInfo.InvariantCulture.NumberFormat.NativeDigits, NationalDigits);

            public static Func<string, string> GetConverterFromNationalDigits(string[] NationalDigits)
                => GetDigitConverter(NationalDigits, System.Globalization.CultureInfo.InvariantCulture.NumberFormat.NativeDigits);

            public static Func<string, string> GetConverterToNationalDigits(IFormatProvider NationalFormatProvider)
                => GetConverterToNationalDigits((NationalFormatProvider.GetFormat(typeof(System.Globalization.NumberFormatInfo)) as System.Globalization.NumberFormatInfo).NativeDigits);

            public static Func<string, string> GetConverterFromNationalDigits(IFormatProvider NationalFormatProvider)
                => GetConverterFromNationalDigits((NationalFormatProvider.GetFormat(typeof(System.Globalization.NumberFormatInfo)) as System.Globalization.NumberFormatInfo).NativeDigits);

            /// <summary>
            /// Builds a filter that keeps only symbols the culture uses in numbers and counts what
            /// it drops. The allowed set is SpecificValidChars plus the NaN, infinity and sign
            /// symbols and the native digits; single characters match directly, longer strings as
            /// whole substrings.
            /// </summary>
            private static TextParser GetTextPreparser(System.Globalization.NumberFormatInfo NumberFormatInfo, IEnumerable<string> SpecificValidChars)
            {
                // Captured by the deferred Where filters below and updated by the returned parser,
                // so those filters are re-evaluated at each position and offer only symbols that
                // still fit in the remaining text, keeping Substring in range.
                int i = 0;
                int textLength = int.MaxValue;

                SpecificValidChars = SpecificValidChars.Union(new[] {
                    NumberFormatInfo.NaNSymbol, NumberFormatInfo.NegativeInfinitySymbol,
                    NumberFormatInfo.NegativeSign, NumberFormatInfo.PositiveInfinitySymbol,
                    NumberFormatInfo.PositiveSign
                }.Union(NumberFormatInfo.NativeDigits));

                var oneCharSymbols = SpecificValidChars.Where(s => s.Length == 1);
                var charSymbols = oneCharSymbols.Select(s => s[0]).ToArray();

                // Empty strings are removed because a zero-length match would never advance i.
                var other = SpecificValidChars.Except(oneCharSymbols).Where(s => s.Length > 0).ToArray();
                // Symbols that begin with a single-character symbol, such as a negative-infinity
                // symbol beginning with the negative sign, are tried before single characters, or
                // their first character would be taken alone.
                var preSymbols = other.Where(s => oneCharSymbols.Any(c => s.StartsWith(c))).ToArray();

                var postStringSymbols = other.Except(preSymbols).ToArray().Where(s => s.Length <= textLength - i);
                var preStringSymbols = preSymbols.Where(s => s.Length <= textLength - i);

                return (string text, out int invalidChars) => {
                    invalidChars = 0;
                    textLength = text.Length;
                    var result = new StringBuilder();

                    i = 0;
                    string z;
                    // Order at each position: prefixed symbols, then digits (char.IsDigit, so any
                    // Unicode decimal digit) and single-character symbols, then other long
                    // symbols; anything else is skipped and counted. With '.' and ',' separators,
                    // "$1,234.5x" yields "1,234.5" and 2 invalid characters.
                    while (i < textLength)
                    {
                        if ((z = preStringSymbols.Where(ss => text.Substring(i, ss.Length).Equals(ss)).FirstOrDefault()) != null)
                        {
                            result.Append(z);
                            i += z.Length;
                        }
                        else if (char.IsDigit(text[i])
                            || charSymbols.Contains(text[i]))
                        {
                            result.Append(text[i]);
                            i++;
                        }
                        else if ((z = postStringSymbols.Where(ss => text.Substring(i, ss.Length).Equals(ss)).FirstOrDefault()) != null)
                        {
                            result.Append(z);
                            i += z.Length;
                        }
                        else
                        {
                            invalidChars++;
                            i++;
                        }
                    }

                    return result.ToString();
                };
            }
            /// <summary>
            /// Keeps the number decimal and group separators plus any extra strings; null extras
            /// mean the separators alone.
            /// </summary>
            private static TextParser GetNumberTextPreparser(IFormatProvider NationalFormatProvider, IEnumerable<string> SpecificValidChars)
            {
                var nfi = (NumberFormatInfo)NationalFormatProvider.GetFormat(typeof(System.Globalization.NumberFormatInfo));
                var seps = new string[] { nfi.NumberDecimalSeparator, nfi.NumberGroupSeparator };

                if (SpecificValidChars != null)
                    return GetTextPreparser(nfi, seps.Union(SpecificValidChars).ToArray());
                else
                    return GetTextPreparser(nfi, seps);
            }

            public static TextParser GetNumberTextPreparser(IFormatProvider NationalFormatProvider)
                => GetNumberTextPreparser(NationalFormatProvider, null);

            public static TextParser GetCurrencyTextPreparser(IFormatProvider NationalFormatProvider)
            {
                var nfi = (NumberFormatInfo)NationalFormatProvider.GetFormat(typeof(System.Globalization.NumberFormatInfo));
                var seps = new string[] { nfi.CurrencyDecimalSeparator, nfi.CurrencyGroupSeparator };
                return GetTextPreparser(nfi, seps);
            }

            /// <summary>
            /// Percent separators and the percent and per-mille symbols are added on top of the
            /// number separators through the overload above.
            /// </summary>
            public static TextParser GetPercentTextPreparser(IFormatProvider NationalFormatProvider)
            {
                var nfi = (NumberFormatInfo)NationalFormatProvider.GetFormat(typeof(System.Globalization.NumberFormatInfo));
                var seps = new string[] { nfi.PercentDecimalSeparator, nfi.PercentGroupSeparator, nfi.PercentSymbol, nfi.PerMilleSymbol };
                return GetNumberTextPreparser(NationalFormatProvider, seps);
            }

            /// <summary>
            /// Returns the filtered text and reports how many characters were discarded.
            /// </summary>
            public delegate string TextParser(string text, out int numberOfInvalidChars);

        }

        private bool TryStringTo<I>(TryStringToParse<I> parse
                    , string Text, string Format, out I Result
                    , INumberConverterInfo ConverterInfo)
        {
            // A ConverterInfo argument is used directly; any other implementation has its settings
            // copied onto a clone of the defaults.
            var info = this.ConverterInfo;
            if(ConverterInfo != null) {
                if(ConverterInfo is ConverterInfo)
                    info = ConverterInfo as ConverterInfo;
                else
                    ConverterInfo.CloneTo(info = info.Clone());
            }


            // The settings take part in the key only through their hash code, computed before
            // CustomizeCultures runs.
            var cacheKey = new Tuple<Type, string, string, int>(typeof(I), Text, Format, ((INumberConverterInfo)info).GetHashCode());
            Tuple<bool, object> result;
            if(resultCache.TryGetCachedResult(cacheKey, out result)) {
                Result = (I)result.Item2;
                return result.Item1;
            }

            info.CustomizeCultures(Text, Format);

            // The bundles are built in parallel, but AsOrdered keeps the order of
            // PossibleFormatProviders, so the loop below tries them in that order and the earliest
            // success wins.
            var providers = info.PossibleFormatProviders
                                .AsParallel()
                                .AsOrdered()
                                .Select(fp =>
                                            new FormatProviderInfo
                                            {
                                                FormatProvider = fp,
                                                ConvertTo = FormatProviderInfo.GetConverterToNationalDigits(fp),
                                                ConvertFrom = FormatProviderInfo.GetConverterFromNationalDigits(fp),
                                                NumberTextPreparser = FormatProviderInfo.GetNumberTextPreparser(fp),
                                                CurrencyTextPreparser = FormatProviderInfo.GetCurrencyTextPreparser(fp),
                                                PercentTextPreparser = FormatProviderInfo.GetPercentTextPreparser(fp)
                                    }
                                );

            Result = default(I);
            foreach (var ci in providers)
            {
                if (parse(ci, out Result))
                {
                    resultCache.AddResult(cacheKey, new Tuple<bool, object>(true, Result));
                    return true;
                }
            }

            // Every provider failed: reset Result, which the last attempt may have set, and cache
            // the failure.
            Result = default(I);
            resultCache.AddResult(cacheKey, new Tuple<bool, object>(false, default(I)));
            return false;
        }

        public bool TryStringToDecimal(string Text, string Format, out decimal Result,
                    ConversionKind Kind = ConversionKind.Number, INumberConverterInfo ConverterInfo = null)
        {
            // With no Format, the preparser must have dropped nothing; with a Format, the value
            // formatted again must equal Text in ASCII or in native digits. For "1,234.50" in an
            // en-US-style culture, Format "#,##0.00" round-trips, while "0.00" gives "1234.50" and
            // is rejected.
            Func<FormatProviderInfo, decimal, int, bool> convert =
                    (ci, res, invalidChars) =>
                       string.IsNullOrEmpty(Format) ?
                       invalidChars == 0 :
                       (
                           res.ToString(CorrectFormatByCulture(Format, ci, Kind), ci.FormatProvider)
                               .Pipe(cs => cs.Equals(Text) || ci.ConvertTo(cs).Equals(Text))
                       );

            return TryStringTo((FormatProviderInfo ci, out decimal res) => {

                // Native digits become ASCII first, so the framework parser and the preparsers see
                // ordinary digits.
                var lclText = ci.ConvertFrom(Text);

                // Number, currency and percent preparsers are tried in order; || stops at the
                // first that parses under NumberStyles.Any and passes convert, and each attempt
                // overwrites res.
                return
                    ((decimal.TryParse(ci.NumberTextPreparser(lclText, out var numberOfInvalidChars), NumberStyles.Any, ci.FormatProvider, out res)
                            && convert(ci, res, numberOfInvalidChars))
                        ||
                        (decimal.TryParse(ci.CurrencyTextPreparser(lclText, out numberOfInvalidChars), NumberStyles.Any, ci.FormatProvider, out res)
                            && convert(ci, res, numberOfInvalidChars))
                        ||
                        (decimal.TryParse(ci.PercentTextPreparser(lclText, out numberOfInvalidChars), NumberStyles.Any, ci.FormatProvider, out res)
                            && convert(ci, res, numberOfInvalidChars)));
            }, Text, Format, out Result, ConverterInfo);
        }

        /// <summary>
        /// Same flow as TryStringToDecimal, parsing to long.
        /// </summary>
        public bool TryStringToInteger(string Text, string Format, out long Result,
            ConversionKind Kind = ConversionKind.Number, INumberConverterInfo ConverterInfo = null)
        {
            Func<FormatProviderInfo, long, int, bool> convert =
                    (ci, res, invalidChars) =>
                       string.IsNullOrEmpty(Format) ?
                       invalidChars == 0 :
                       (
                           res.ToString(CorrectFormatByCulture(Format, ci, Kind), ci.FormatProvider)
                               .Pipe(cs => cs.Equals(Text) || ci.ConvertTo(cs).Equals(Text))
                       );

            return TryStringTo((FormatProviderInfo ci, out long res) => {

                var lclText = ci.ConvertFrom(Text);

                return
                    ((long.TryParse(ci.NumberTextPreparser(lclText, out var numberOfInvalidChars), NumberStyles.Any, ci.FormatProvider, out res)
                            && convert(ci, res, numberOfInvalidChars))
                        ||
                        (long.TryParse(ci.CurrencyTextPreparser(lclText, out numberOfInvalidChars), NumberStyles.Any, ci.FormatProvider, out res)
                            && convert(ci, res, numberOfInvalidChars))
                        ||
                        (long.TryParse(ci.PercentTextPreparser(lclText, out numberOfInvalidChars), NumberStyles.Any, ci.FormatProvider, out res)
                            && convert(ci, res, numberOfInvalidChars)));
            }, Text, Format, out Result, ConverterInfo);
        }


        /// <summary>
        /// Same flow with double; because of the round-trip check, the value must print back
        /// exactly as written under Format.
        /// </summary>
        public bool TryStringToFloat(string Text, string Format, out double Result,
            ConversionKind Kind = ConversionKind.Number, INumberConverterInfo ConverterInfo = null)
        {
            Func<FormatProviderInfo, double, int, bool> convert =
                    (ci, res, invalidChars) =>
                       string.IsNullOrEmpty(Format) ?
                       invalidChars == 0 :
                       (
                           res.ToString(CorrectFormatByCulture(Format, ci, Kind), ci.FormatProvider)
                               .Pipe(cs => cs.Equals(Text) || ci.ConvertTo(cs).Equals(Text))
                       );

            return TryStringTo((FormatProviderInfo ci, out double res) => {

                var lclText = ci.ConvertFrom(Text);

                return
                    ((double.TryParse(ci.NumberTextPreparser(lclText, out var numberOfInvalidChars), NumberStyles.Any, ci.FormatProvider, out res)
                            && convert(ci, res, numberOfInvalidChars))
                        ||
                        (double.TryParse(ci.CurrencyTextPreparser(lclText, out numberOfInvalidChars), NumberStyles.Any, ci.FormatProvider, out res)
                            && convert(ci, res, numberOfInvalidChars))
                        ||
                        (double.TryParse(ci.PercentTextPreparser(lclText, out numberOfInvalidChars), NumberStyles.Any, ci.FormatProvider, out res)
                            && convert(ci, res, numberOfInvalidChars)));
            }, Text, Format, out Result, ConverterInfo);
        }

        /// <summary>
        /// Read by CorrectFormatByCulture; false by default, so formats are used as .NET syntax
        /// unless a caller sets it.
        /// </summary>
        public bool FormatUseNativeSeparators
        {
            get;
            set;
        }

        /// <summary>
        /// One attempt against a single provider; TryStringTo calls it per candidate.
        /// </summary>
        private delegate bool TryStringToParse<I>(FormatProviderInfo ConverterInfo, out I Result);
    }
}
