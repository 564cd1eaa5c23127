/*
 * Holds an editable date and number format, cloned from the current culture by default, and works
 * out which installed cultures match it. Each property setter edits the private DateTimeFormatInfo
 * or NumberFormatInfo and only raises dirty flags. The costly ranking runs lazily, the next time
 * PossibleFormatProviders, a format hash or CustomizeCultures is used. RefreshValidCultures scores
 * every culture from GetAllCultures, keeps the best matches and then calls RefreshCulturesSets,
 * which indexes the remaining cultures by native digits, currency symbol and NaN or infinity
 * symbols. CustomizeCultures uses those indexes to add cultures whose characters appear in a
 * sample text, and PossibleFormatProviders exposes the combined set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace Telmerio.NET.Converters
{
    /// <summary>
    /// Exposed to COM with a fixed GUID and no generated class interface, so COM clients reach it
    /// only through the interfaces it implements.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.Guid("CB37B65D-610F-48E8-86E1-0D4138302268")]
    public class ConverterInfo : BaseConverterInfo, IFormatProvider, IConverterInfo, IDateTimeConverterInfo,
                                 INumberConverterInfo
    {
        #region Fields

        /// <summary>
        /// Separator for the list properties: day names, month names and AM/PM designators are read
        /// and written as one string joined with ';'.
        /// </summary>
        private const char Sep = ';';
        /// <summary>
        /// Score for each matching pattern, separator, first day or digit count in the ranking;
        /// StringRankModifier (2) is the weight for each matching name, designator or currency
        /// symbol.
        /// </summary>
        private const int RankModifier = 1;
        private const int StringRankModifier = 2;

        /// <summary>
        /// Dirty flags that all start true, so the first read does the full work: this one triggers
        /// re-ranking, the next rebuilds the possible set and its lookup tables, and the third
        /// rebuilds PossibleFormatProviders.
        /// </summary>
        private bool mustRefreshValidCultures =
            true;

        private bool mustRefreshPossibleCultures =
            true;

        private bool mustRefreshFormatProviders =
            true;

        /// <summary>
        /// Mark the cached hashes stale; each is recomputed on the next call to the matching
        /// explicit GetHashCode.
        /// </summary>
        private bool calculateDateTimeFormatInfoHash =
            true;

        private bool calculateNumberFormatInfoHash =
            true;

        /// <summary>
        /// The editable formats that every culture is ranked against, and the fallback answer of
        /// GetFormat.
        /// </summary>
        private DateTimeFormatInfo datetimeInfo;

        private NumberFormatInfo numberInfo;

        /// <summary>
        /// Shared by every instance and filled once on first use, since the installed cultures
        /// don't depend on any instance's formats.
        /// </summary>
        private static ParallelQuery<CultureInfo> allCultures;

        /// <summary>
        /// Cultures at the top score, or at the top two scores when none matches every value. It is
        /// a deferred query over the ranking.
        /// </summary>
        private ParallelQuery<CultureInfo> validCultures;

        /// <summary>
        /// Non-null only when exactly one culture matches every compared value; GetFormat then
        /// answers from it.
        /// </summary>
        private CultureInfo singleCulture;

        /// <summary>
        /// Cultures added by CustomizeCultures. They accumulate across calls and the setters don't
        /// clear them, so they stay in PossibleCultures after the formats change.
        /// </summary>
        private ParallelQuery<CultureInfo> CustomCultures;

        /// <summary>
        /// validCultures plus CustomCultures.
        /// </summary>
        private ParallelQuery<CultureInfo> possibleCultures;

        private ParallelQuery<IFormatProvider> formatProviders;

        private int dateTimeFormatInfoHash;

        private int numberFormatInfoHash;

        /// <summary>
        /// Native digits, currency symbols and NaN/infinity symbols of the possible cultures.
        /// CustomizeCultures treats characters outside these as a sign that other cultures are
        /// needed.
        /// </summary>
        private string[] digitSets;

        private string[] currencySymbols;

        private string[] symbols;

        /// <summary>
        /// Cultures outside the possible set, grouped by native digit array, currency symbol and
        /// NaN/infinity symbol, so CustomizeCultures can find cultures by a character it found in
        /// the text.
        /// </summary>
        private ParallelQuery<IGrouping<string[], CultureInfo>> digitsCultures;

        private ParallelQuery<IGrouping<string, CultureInfo>> currencyCultures;

        private ParallelQuery<IGrouping<string, CultureInfo>> symbolsCultures;

        #endregion

        #region Constructors

        /// <summary>
        /// Stores the given objects as they are, without cloning, so the setters write straight
        /// into them.
        /// </summary>
        private ConverterInfo(DateTimeFormatInfo DateTimeFormatInfo, NumberFormatInfo NumberFormatInfo)
        {
            datetimeInfo = DateTimeFormatInfo;
            numberInfo = NumberFormatInfo;
        }

        /// <summary>
        /// A freshly constructed format object is culture-independent and writable.
        /// </summary>
        private ConverterInfo(NumberFormatInfo NumberFormatInfo) : this(new DateTimeFormatInfo(), NumberFormatInfo)
        {
        }

        private ConverterInfo(DateTimeFormatInfo DateTimeFormatInfo) : this(DateTimeFormatInfo, new NumberFormatInfo())
        {
        }

        /// <summary>
        /// The date and number formats are cloned because the current culture's format objects are
        /// normally read-only and the property setters write to them.
        /// </summary>
        public ConverterInfo()
            : this((DateTimeFormatInfo)Thread.CurrentThread.CurrentCulture.DateTimeFormat.Clone(), (NumberFormatInfo)Thread.CurrentThread.CurrentCulture.NumberFormat.Clone())
        {
        }

        static ConverterInfo()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Takes every culture of the listed types and drops each culture that is the parent of a
        /// culture whose own parent isn't the invariant culture. This leaves the most specific
        /// cultures. Example: en-US has parent en, so en is collected in parents and removed, while
        /// en-US stays. The result is cached in the static field.
        /// </summary>
        private static ParallelQuery<CultureInfo> GetAllCultures()
        {
            if (allCultures != null)
            {
                return allCultures;
            }
            CultureInfo invCulture = CultureInfo.InvariantCulture;
            ParallelQuery<CultureInfo> all = CultureInfo.GetCultures(CultureTypes.NeutralCultures |
                                              CultureTypes.SpecificCultures |
                                              CultureTypes.InstalledWin32Cultures |
                                              CultureTypes.UserCustomCulture |
                                              CultureTypes.WindowsOnlyCultures |
                                              CultureTypes.FrameworkCultures).AsParallel();
            ParallelQuery<CultureInfo> specialized = all.Where(c => !ReferenceEquals(c.Parent, invCulture));
            ParallelQuery<CultureInfo> parents = specialized.Select(c => c.Parent).Distinct();
            allCultures = all.Except(parents);
            return allCultures;
        }

        /// <summary>
        /// Rebuilds the digit, currency and symbol lookups after the possible set changed. It first
        /// makes sure the ranking is current; that call returns at once when RefreshValidCultures
        /// is the caller, because that method clears its flag before calling here.
        /// </summary>
        private void RefreshCulturesSets()
        {
            RefreshValidCultures();
            if (!mustRefreshPossibleCultures)
            {
                return;
            }
            // Reading PossibleCultures rebuilds it and clears mustRefreshPossibleCultures, so a
            // later call here returns early. Materialising to an array stops the ranking query
            // from running again for each set operation below.
            var possible = PossibleCultures.ToArray().AsParallel().AsUnordered();
            digitSets = possible.SelectMany(c => c.NumberFormat.NativeDigits).Distinct().ToArray();
            currencySymbols = possible.Select(c => c.NumberFormat.CurrencySymbol).Distinct().ToArray();
            ParallelQuery<NumberFormatInfo> nfis = possible.Select(c => c.NumberFormat);
            symbols =
                nfis.Select(f => f.NaNSymbol).Union(nfis.Select(f => f.NegativeInfinitySymbol)).
                     Union(nfis.Select(f => f.PositiveInfinitySymbol)).Distinct().ToArray();
            // Only cultures outside the possible set are indexed, so CustomizeCultures can add
            // just cultures that aren't offered yet.
            ParallelQuery<CultureInfo> others = GetAllCultures().Except(possible).ToArray().AsParallel().AsUnordered();
            // Keyed by the whole NativeDigits array, with ArrayEqualityComparer deciding key
            // equality.
            digitsCultures =
                others.GroupBy(c => c.NumberFormat.NativeDigits, new ArrayEqualityComparer<string>()).ToArray().AsParallel
                    ().AsUnordered();
            currencyCultures = others.GroupBy(c => c.NumberFormat.CurrencySymbol).ToArray().AsParallel().AsUnordered();
            // Three separate groupings are combined, so one culture can appear under its NaN,
            // negative infinity and positive infinity symbols.
            symbolsCultures =
                others.GroupBy(c => c.NumberFormat.NaNSymbol).Union(others.GroupBy(c => c.NumberFormat.NegativeInfinitySymbol)).
                       Union(others.GroupBy(c => c.NumberFormat.PositiveInfinitySymbol)).ToArray().AsParallel().AsUnordered();
        }

        /// <summary>
        /// Scores each culture against the current datetimeInfo and numberInfo and keeps the best.
        /// Each name array is compared with a Join, which yields one pair for every equal name, so
        /// position doesn't matter and a name present in both arrays counts wherever it sits.
        /// Example: if all 7 of a culture's abbreviated day names occur in datetimeInfo's list,
        /// that term adds 7 × 1 × 2 = 14.
        /// </summary>
        private void RefreshValidCultures()
        {
            if (!mustRefreshValidCultures)
            {
                return;
            }

            // Each item pairs a culture with its score. The query is deferred, so every later Max,
            // Where and Except enumerates it again.
            var existing =
                GetAllCultures().
                    Select(
                        c =>
                        new
                        {
                            Culture = c,
                            Rank = c.DateTimeFormat.AbbreviatedDayNames.Join(datetimeInfo.AbbreviatedDayNames,
                                           cadn => cadn, adn => adn,
                                           (cadn, adn) => RankModifier).Sum()*StringRankModifier +
                                   c.DateTimeFormat.AbbreviatedMonthNames.Join(datetimeInfo.AbbreviatedMonthNames,
                                       camn => camn, amn => amn,
                                       (camn, amn) => RankModifier).Sum()*StringRankModifier + c.DateTimeFormat.DayNames.Join(
                                                                                                  datetimeInfo.DayNames,
                                                                                                  cdn => cdn, dn => dn,
                                                                                                  (cdn, dn) =>
                                                                                                  RankModifier).Sum()*StringRankModifier +
                                   c.DateTimeFormat.MonthNames.Join(datetimeInfo.MonthNames,
                                       cmn => cmn, mn => mn,
                                       (cmn, mn) => RankModifier).Sum()*StringRankModifier +
                                   ((c.DateTimeFormat.AMDesignator == datetimeInfo.AMDesignator) ? StringRankModifier : 0) +
                                   ((c.DateTimeFormat.PMDesignator == datetimeInfo.PMDesignator) ? StringRankModifier : 0) +
                                   ((c.DateTimeFormat.DateSeparator == datetimeInfo.DateSeparator) ? RankModifier : 0) +
                                   ((c.DateTimeFormat.FirstDayOfWeek == datetimeInfo.FirstDayOfWeek) ? RankModifier : 0) +
                                   ((c.DateTimeFormat.FullDateTimePattern == datetimeInfo.FullDateTimePattern)
                                        ? RankModifier
                                        : 0) +
                                   ((c.DateTimeFormat.LongDatePattern == datetimeInfo.LongDatePattern)
                                        ? RankModifier
                                        : 0) +
                                   ((c.DateTimeFormat.LongTimePattern == datetimeInfo.LongTimePattern)
                                        ? RankModifier
                                        : 0) +
                                   ((c.DateTimeFormat.MonthDayPattern == datetimeInfo.MonthDayPattern)
                                        ? RankModifier
                                        : 0) +
                                   ((c.DateTimeFormat.ShortDatePattern == datetimeInfo.ShortDatePattern)
                                        ? RankModifier
                                        : 0) +
                                   ((c.DateTimeFormat.ShortTimePattern == datetimeInfo.ShortTimePattern)
                                        ? RankModifier
                                        : 0) +
                                   ((c.DateTimeFormat.TimeSeparator == datetimeInfo.TimeSeparator) ? RankModifier : 0) +
                                   ((c.DateTimeFormat.YearMonthPattern == datetimeInfo.YearMonthPattern)
                                        ? RankModifier
                                        : 0) +
                                   ((c.NumberFormat.CurrencySymbol == numberInfo.CurrencySymbol) ? StringRankModifier : 0) +
                                   ((c.NumberFormat.CurrencyDecimalDigits == numberInfo.CurrencyDecimalDigits)
                                        ? RankModifier
                                        : 0) +
                                   ((c.NumberFormat.CurrencyDecimalSeparator == numberInfo.CurrencyDecimalSeparator)
                                        ? RankModifier
                                        : 0) +
                                   ((c.NumberFormat.CurrencyGroupSeparator == numberInfo.CurrencyGroupSeparator)
                                        ? RankModifier
                                        : 0) +
                                   ((c.NumberFormat.NumberDecimalDigits == numberInfo.NumberDecimalDigits)
                                        ? RankModifier
                                        : 0) +
                                   ((c.NumberFormat.NumberDecimalSeparator == numberInfo.NumberDecimalSeparator)
                                        ? RankModifier
                                        : 0) +
                                   ((c.NumberFormat.NumberGroupSeparator == numberInfo.NumberGroupSeparator)
                                        ? RankModifier
                                        : 0)
                        });

            var existingOld = validCultures;
            var existingOldSingle = singleCulture;

            // This must find all matching cultures including the default, which must allways be validated
            int maxRank = existing.Max(a => a.Rank);

            // 102 is the score when everything matches once. The 7 abbreviated day names, 13
            // abbreviated month names, 7 day names and 13 month names, plus AM, PM and the
            // currency symbol, make 43 matches at 2 points. The 10 date/time patterns, separators
            // and first day, plus 6 number settings, make 16 matches at 1 point.
            if (maxRank == (43*StringRankModifier + 16*RankModifier))
            {
                // Every culture with the full score is valid; singleCulture is set only when
                // exactly one of them exists.
                validCultures = existing.Where(c => c.Rank == maxRank).Select(c => c.Culture);
                singleCulture = validCultures.Count() == 1 ? (validCultures.First()) : null;
            } // This must find the two culture with the same values of the default culture. Even CurrentCulture
            else
            {
                // Without a full match, the cultures at the best and the next lower score are both
                // kept and no single culture is chosen, so GetFormat falls back to the instance's
                // own formats.
                int secondRank = existing.Where(a => a.Rank < maxRank).Max(a => a.Rank);
                validCultures =
                    existing.Where(c => (c.Rank == maxRank) || (c.Rank == secondRank)).Select(c => c.Culture);
                singleCulture = null;
            }

            // Cleared before RefreshCulturesSets runs, because that method and the
            // PossibleCultures getter call back into this one and would otherwise rank again.
            mustRefreshValidCultures = false;
            // Downstream caches are flagged only on the first ranking or when the single culture
            // or the set of valid cultures actually changed. The null test precedes the Except
            // calls so they never get a null source.
            var mustRefresh = !Equals(existingOldSingle, singleCulture) || existingOld == null ||
                              existingOld.Except(validCultures).Any() || validCultures.Except(existingOld).Any();
            if (mustRefresh)
            {
                mustRefreshFormatProviders = true;
                mustRefreshPossibleCultures = true;
            }

            RefreshCulturesSets();
        }

        /// <summary>
        /// Every setter calls this. It raises flags and drops the single matching culture, so the
        /// costly ranking is put off until a provider, hash or customization is next requested.
        /// </summary>
        private void ResetValidCultures()
        {
            // Dropped at once so GetFormat stops answering from a culture that may no longer
            // match.
            singleCulture = null;
            mustRefreshValidCultures = true;
            mustRefreshPossibleCultures = true;
            mustRefreshFormatProviders = true;
            calculateDateTimeFormatInfoHash = true;
            calculateNumberFormatInfoHash = true;
        }

        /// <summary>
        /// Prefers the single matching culture's format. Otherwise it returns datetimeInfo for a
        /// DateTimeFormatInfo request, numberInfo for a NumberFormatInfo request, and null for
        /// other types. It doesn't refresh the ranking, so right after any setter singleCulture is
        /// null and the instance's own formats answer.
        /// </summary>
        public override object GetFormat(Type formatType)
        {
            object format = (singleCulture != null) ? singleCulture.GetFormat(formatType) : null;
            if (format == null)
            {
                format = datetimeInfo.GetFormat(formatType) ?? numberInfo.GetFormat(formatType);
            }
            return format;
        }

        /// <summary>
        /// Rebuilt only when flagged: ranks if needed, then unions the valid cultures with any
        /// custom ones.
        /// </summary>
        private ParallelQuery<CultureInfo> PossibleCultures
        {
            get
            {
                if (!mustRefreshPossibleCultures)
                {
                    return possibleCultures;
                }
                RefreshValidCultures();
                // This must be all possible combinations
                possibleCultures = (CustomCultures == null) ? validCultures : validCultures.Union(CustomCultures);
                mustRefreshPossibleCultures = false;
                return possibleCultures;
            }
        }

        /// <summary>
        /// Starts from the single matching culture, or from this instance when there is none, and
        /// adds every other possible culture. The single culture is filtered out of the rest so it
        /// isn't listed twice. The result is cached until a setter, a changed ranking or
        /// CustomizeCultures flags it.
        /// </summary>
        public ParallelQuery<IFormatProvider> PossibleFormatProviders
        {
            get
            {
                if (!mustRefreshFormatProviders)
                {
                    return formatProviders;
                }
                RefreshValidCultures();
                // The cast gives both operands of ?? a common type.
                IFormatProvider provider = (IFormatProvider)singleCulture ?? this;
                formatProviders = (new IFormatProvider[] {provider})
                                      .AsParallel().AsOrdered().Union(PossibleCultures.Where(c => !c.Equals(singleCulture)).Cast<IFormatProvider>());
                mustRefreshFormatProviders = false;
                return formatProviders;
            }
        }

        /// <summary>
        /// Looks in a sample Text, and an optional Format, for digits, currency symbols and
        /// NaN/infinity symbols that no possible culture uses, and adds the cultures that do use
        /// them to CustomCultures. The ranking runs first so that digitSets, currencySymbols and
        /// symbols are filled.
        /// </summary>
        public void CustomizeCultures(string Text, string Format)
        {
            RefreshValidCultures();
            bool hasCurrency = false;
            string[] availableDigits;
            if (string.IsNullOrEmpty(Format))
            {
                // Texts over 1024 characters are scanned with PLINQ. Either way the result is each
                // distinct digit character as a one-character string, and char.IsDigit accepts
                // decimal digits of any Unicode script.
                var items = (Text.Length > 1024)
                    ? (Text.AsParallel().Where(char.IsDigit).Distinct().Select(c => new string(c, 1)))
                    : (Text.Where(char.IsDigit).Distinct().Select(c => new string(c, 1)));
                // Keeps only digits no possible culture lists among its native digits; for example
                // "123" against cultures whose native digits are 0–9 leaves none.
                availableDigits = items.Except(digitSets).ToArray();
            }
            else
            {
                var digits = (Text.Length > 1024)
                    ? (Text.AsParallel().Where(char.IsDigit).Distinct().Select(c => new string(c, 1)).ToArray())
                    : (Text.Where(char.IsDigit).Distinct().Select(c => new string(c, 1)).ToArray());
                availableDigits = digits.Except(digitSets).ToArray();
                // Currency cultures are searched only when a Format is given, the text has at
                // least one digit, and neither the Format nor the text contains a currency symbol
                // of any possible culture.
                hasCurrency = (digits.Length > 0) && !string.IsNullOrEmpty(Format) &&
                              !currencySymbols.Any(s => Format.Contains(s) || Text.Contains(s));
            }
            bool hasDigits = availableDigits.Length > 0;
            // True when the text contains none of the possible cultures' NaN or infinity symbols.
            // Plain numeric text sets it too; the lookup below then keeps only cultures whose
            // symbol occurs in the text and that can parse it.
            bool hasSymbol = !symbols.Any(sy => Text.Contains(sy));
            if (hasDigits || hasCurrency || hasSymbol)
            {
                ParallelQuery<CultureInfo> custom = Enumerable.Empty<CultureInfo>().AsParallel();
                if (hasDigits)
                {
                    // Adds every culture in a digit group that shares at least one of the unknown
                    // digits.
                    var digit =
                        digitsCultures.Where(g => g.Key.Intersect(availableDigits).Any()).SelectMany(
                                                                                               g => g);
                    custom = digit.Union(custom);
                }
                if (hasCurrency)
                {
                    // Cultures whose currency symbol appears in the format, and, separately, those
                    // whose symbol appears in the text.
                    var currency1 =
                        currencyCultures.Where(cs => Format.Contains(cs.Key)).SelectMany(cs => cs);
                    var currency2 =
                        currencyCultures.Where(cs => Text.Contains(cs.Key)).SelectMany(cs => cs);
                    custom = currency1.Union(currency2).Distinct()
                                      .Union(custom);
                }
                // A culture passes if the whole text parses as a double under it with any number
                // style allowed.
                Func<IFormatProvider, bool> tryParse =
                    formatProvider => { double @outD; return Double.TryParse(Text, NumberStyles.Any, formatProvider, out @outD); };
                if (hasSymbol)
                {
                    var symbol =
                        symbolsCultures.Where(g => Text.Contains(g.Key)).SelectMany(g => g).
                                        Distinct();
                    // Symbol cultures are kept only when the text also parses under them, which
                    // drops cultures whose symbol merely occurs somewhere inside the text.
                    custom = symbol.Where(c => tryParse(c)).Union(custom);
                }
                // Nothing changes unless at least one culture was found.
                if (custom.Any())
                {
                    if (CustomCultures != null)
                    {
                        // Earlier customizations are merged in; this method is the only writer of
                        // CustomCultures, so the set only grows.
                        ParallelQuery<CultureInfo> all = ((CustomCultures != null) ? (CustomCultures.ToArray())
                                                             : (new CultureInfo[0])).AsParallel();
                        custom = custom.Union(all);
                    }
                    // Materialised so the union isn't re-evaluated on every read. Both caches are
                    // then flagged and the lookups rebuilt at once, which moves the new cultures
                    // out of the indexed others.
                    CustomCultures = custom.ToArray().AsParallel();
                    mustRefreshPossibleCultures = true;
                    mustRefreshFormatProviders = true;
                    RefreshCulturesSets();
                }
            }
        }

        /// <summary>
        /// The new instance starts from the current thread culture's formats, which CloneTo then
        /// replaces with copies of this instance's formats; CustomCultures isn't copied.
        /// </summary>
        public ConverterInfo Clone()
        {
            var result = new ConverterInfo();
            CloneTo(result);
            return result;
        }

        IConverterInfo IConverterInfo.Clone()
        {
            var result = new ConverterInfo();
            CloneTo(result);
            return result;
        }

        /// <summary>
        /// For a ConverterInfo destination, both format objects are deep-copied and its cached
        /// ranking reset. Any other destination receives the values through its property setters,
        /// date/time values first and number values second.
        /// </summary>
        public void CloneTo(IConverterInfo Destination)
        {
            if (Destination is ConverterInfo)
            {
                var info = Destination as ConverterInfo;
                info.datetimeInfo = (DateTimeFormatInfo)datetimeInfo.Clone();
                info.numberInfo = (NumberFormatInfo)numberInfo.Clone();
                info.ResetValidCultures();
                return;
            }
            ((IDateTimeConverterInfo)this).CloneTo(Destination);
            ((INumberConverterInfo)this).CloneTo(Destination);
        }
        #endregion

        #region Properties

        public string AbbreviatedDayNames
        {
            // Joined with Sep; for an English culture this gives "Sun;Mon;Tue;Wed;Thu;Fri;Sat".
            get { return datetimeInfo.AbbreviatedDayNames.Aggregate((a, e) => a + Sep + e); }
            set
            {
                if (value == null)
                {
                    return;
                }
                var days = value.Split(Sep);
                // Input other than exactly seven ';'-separated names is ignored without error,
                // leaving the old names and caches in place.
                if ((days == null) || (days.Length != 7))
                {
                    return;
                }
                datetimeInfo.AbbreviatedDayNames = days;
                ResetValidCultures();
            }
        }

        public string AbbreviatedMonthNames
        {
            get { return datetimeInfo.AbbreviatedMonthNames.Aggregate((a, e) => a + Sep + e); }
            set
            {
                if (value == null)
                {
                    return;
                }
                var months = value.Split(Sep);
                if (months == null)
                {
                    return;
                }
                // Twelve names are padded with an empty 13th, matching the 13-entry arrays
                // DateTimeFormatInfo uses. The getter returns all 13 joined, e.g. "Jan;…;Dec;"
                // with a trailing separator, which splits back into 13 entries, so a value read
                // and written back is accepted. Other counts are ignored.
                if (months.Length == 12)
                {
                    var newMonths = new string[13];
                    months.CopyTo(newMonths, 0);
                    newMonths[12] = "";
                    months = newMonths;
                }
                if (months.Length != 13)
                {
                    return;
                }
                datetimeInfo.AbbreviatedMonthNames = months;
                // Genitive names get the same array, so patterns that use genitive month forms
                // show the new names as well.
                datetimeInfo.AbbreviatedMonthGenitiveNames = datetimeInfo.AbbreviatedMonthNames;
                ResetValidCultures();
            }
        }

        public string AMPMDesignators
        {
            get { return datetimeInfo.AMDesignator + Sep + datetimeInfo.PMDesignator; }
            set
            {
                // ReSharper disable once AssignNullToNotNullAttribute
                var ampm = value.Split(Sep);
                // A single entry sets only AM; entries past the second are ignored.
                if (ampm.Length == 0)
                {
                    return;
                }
                datetimeInfo.AMDesignator = ampm[0];
                if (ampm.Length > 1)
                {
                    datetimeInfo.PMDesignator = ampm[1];
                }
                ResetValidCultures();
            }
        }

        public string DateSeparator
        {
            get { return datetimeInfo.DateSeparator; }
            set
            {
                // Null is stored as an empty string; the other string setters below do the same.
                datetimeInfo.DateSeparator = value ?? "";
                ResetValidCultures();
            }
        }

        public string DayNames
        {
            get { return datetimeInfo.DayNames.Aggregate((a, e) => a + Sep + e); }
            set
            {
                if (value == null)
                {
                    return;
                }
                var days = value.Split(Sep);
                if ((days == null) || (days.Length != 7))
                {
                    return;
                }
                datetimeInfo.DayNames = days;
                ResetValidCultures();
            }
        }

        public int FirstDayOfWeek
        {
            get { return (int)datetimeInfo.FirstDayOfWeek; }
            set
            {
                // Cast without a check; 0 is Sunday. DateTimeFormatInfo throws for values outside
                // 0–6.
                datetimeInfo.FirstDayOfWeek = (DayOfWeek)value;
                ResetValidCultures();
            }
        }

        public string FullDateTimePattern
        {
            get { return datetimeInfo.FullDateTimePattern; }
            set
            {
                datetimeInfo.FullDateTimePattern = value ?? "";
                ResetValidCultures();
            }
        }

        public string LongDatePattern
        {
            get { return datetimeInfo.LongDatePattern; }
            set
            {
                datetimeInfo.LongDatePattern = value ?? "";
                ResetValidCultures();
            }
        }

        public string LongTimePattern
        {
            get { return datetimeInfo.LongTimePattern; }
            set
            {
                datetimeInfo.LongTimePattern = value ?? "";
                ResetValidCultures();
            }
        }

        public string MonthDayPattern
        {
            get { return datetimeInfo.MonthDayPattern; }
            set
            {
                datetimeInfo.MonthDayPattern = value ?? "";
                ResetValidCultures();
            }
        }

        public string MonthNames
        {
            get { return datetimeInfo.MonthNames.Aggregate((a, e) => a + Sep + e); }
            set
            {
                if (value == null)
                {
                    return;
                }
                var months = value.Split(Sep);
                if (months == null)
                {
                    return;
                }
                if (months.Length == 12)
                {
                    var newMonths = new string[13];
                    months.CopyTo(newMonths, 0);
                    newMonths[12] = "";
                    months = newMonths;
                }
                if (months.Length != 13)
                {
                    return;
                }
                datetimeInfo.MonthNames = months;
                // Same 12-or-13 rule and genitive copy as AbbreviatedMonthNames.
                datetimeInfo.MonthGenitiveNames = datetimeInfo.MonthNames;
                ResetValidCultures();
            }
        }

        public string ShortDatePattern
        {
            get { return datetimeInfo.ShortDatePattern; }
            set
            {
                datetimeInfo.ShortDatePattern = value ?? "";
                ResetValidCultures();
            }
        }

        public string ShortTimePattern
        {
            get { return datetimeInfo.ShortTimePattern; }
            set
            {
                datetimeInfo.ShortTimePattern = value ?? "";
                ResetValidCultures();
            }
        }

        public string TimeSeparator
        {
            get { return datetimeInfo.TimeSeparator; }
            set
            {
                datetimeInfo.TimeSeparator = value ?? "";
                ResetValidCultures();
            }
        }

        public string YearMonthPattern
        {
            get { return datetimeInfo.YearMonthPattern; }
            set
            {
                datetimeInfo.YearMonthPattern = value ?? "";
                ResetValidCultures();
            }
        }

        IDateTimeConverterInfo IDateTimeConverterInfo.Clone()
        {
            return ((IConverterInfo)this).Clone();
        }

        /// <summary>
        /// A ConverterInfo destination gets a direct copy. Any other destination goes through its
        /// setters using the ';'-joined forms, so each value passes that destination's own checks.
        /// </summary>
        void IDateTimeConverterInfo.CloneTo(IDateTimeConverterInfo Destination)
        {
            if (Destination is ConverterInfo)
            {
                CloneTo((Destination as ConverterInfo));
                return;
            }
            Destination.AbbreviatedDayNames = AbbreviatedDayNames;
            Destination.AbbreviatedMonthNames = AbbreviatedMonthNames;
            Destination.AMPMDesignators = AMPMDesignators;
            Destination.DateSeparator = DateSeparator;
            Destination.DayNames = DayNames;
            Destination.FirstDayOfWeek = FirstDayOfWeek;
            Destination.FullDateTimePattern = FullDateTimePattern;
            Destination.LongDatePattern = LongDatePattern;
            Destination.LongTimePattern = LongTimePattern;
            Destination.MonthDayPattern = MonthDayPattern;
            Destination.MonthNames = MonthNames;
            Destination.ShortDatePattern = ShortDatePattern;
            Destination.ShortTimePattern = ShortTimePattern;
            Destination.TimeSeparator = TimeSeparator;
            Destination.YearMonthPattern = YearMonthPattern;
        }

        /// <summary>
        /// Cached until the next reset. Ranking first lets GetFormat return the single matching
        /// culture's DateTimeFormatInfo when one exists, so the hash comes from that object rather
        /// than from datetimeInfo.
        /// </summary>
        int IDateTimeConverterInfo.GetHashCode()
        {
            if (!calculateDateTimeFormatInfoHash)
            {
                return dateTimeFormatInfoHash;
            }

            RefreshValidCultures();
            DateTimeFormatInfo instance =
                (DateTimeFormatInfo)GetFormat(typeof(DateTimeFormatInfo));
            dateTimeFormatInfoHash = GetHashCode(instance);
            calculateDateTimeFormatInfoHash = false;
            return dateTimeFormatInfoHash;
        }

        public int CurrencyDecimalDigits
        {
            get { return numberInfo.CurrencyDecimalDigits; }
            set
            {
                // No range check here; NumberFormatInfo itself throws for values outside 0–99.
                numberInfo.CurrencyDecimalDigits = value;
                ResetValidCultures();
            }
        }

        public string CurrencyDecimalSeparator
        {
            get { return numberInfo.CurrencyDecimalSeparator; }
            set
            {
                numberInfo.CurrencyDecimalSeparator = value ?? "";
                ResetValidCultures();
            }
        }

        public string CurrencyGroupSeparator
        {
            get { return numberInfo.CurrencyGroupSeparator; }
            set
            {
                numberInfo.CurrencyGroupSeparator = value ?? "";
                ResetValidCultures();
            }
        }

        public string CurrencySymbol
        {
            get { return numberInfo.CurrencySymbol; }
            set
            {
                numberInfo.CurrencySymbol = value ?? "";
                ResetValidCultures();
            }
        }

        public int NumberDecimalDigits
        {
            get { return numberInfo.NumberDecimalDigits; }
            set
            {
                numberInfo.NumberDecimalDigits = value;
                ResetValidCultures();
            }
        }

        public string NumberDecimalSeparator
        {
            get { return numberInfo.NumberDecimalSeparator; }
            set
            {
                numberInfo.NumberDecimalSeparator = value ?? "";
                // The percent separator follows the number separator; only NumberDecimalSeparator
                // takes part in the ranking.
                numberInfo.PercentDecimalSeparator = value ?? "";
                ResetValidCultures();
            }
        }

        public string NumberGroupSeparator
        {
            get { return numberInfo.NumberGroupSeparator; }
            set
            {
                numberInfo.NumberGroupSeparator = value ?? "";
                // Percent grouping follows number grouping in the same way.
                numberInfo.PercentGroupSeparator = value ?? "";
                ResetValidCultures();
            }
        }

        INumberConverterInfo INumberConverterInfo.Clone()
        {
            return ((IConverterInfo)this).Clone();
        }

        /// <summary>
        /// Same pattern as the date/time CloneTo: a direct copy for a ConverterInfo, setter calls
        /// otherwise.
        /// </summary>
        void INumberConverterInfo.CloneTo(INumberConverterInfo Destination)
        {
            if (Destination is ConverterInfo)
            {
                CloneTo((Destination as ConverterInfo));
                return;
            }
            Destination.CurrencyDecimalDigits = CurrencyDecimalDigits;
            Destination.CurrencyDecimalSeparator = CurrencyDecimalSeparator;
            Destination.CurrencyGroupSeparator = CurrencyGroupSeparator;
            Destination.CurrencySymbol = CurrencySymbol;
            Destination.NumberDecimalDigits = NumberDecimalDigits;
            Destination.NumberDecimalSeparator = NumberDecimalSeparator;
            Destination.NumberGroupSeparator = NumberGroupSeparator;
        }

        /// <summary>
        /// Mirrors the date/time hash: cached until the next reset, and taken from the single
        /// matching culture's NumberFormatInfo when one exists.
        /// </summary>
        int INumberConverterInfo.GetHashCode()
        {
            if (!calculateNumberFormatInfoHash)
            {
                return numberFormatInfoHash;
            }

            RefreshValidCultures();
            NumberFormatInfo instance =
                (NumberFormatInfo)GetFormat(typeof(NumberFormatInfo));
            numberFormatInfoHash = GetHashCode(instance);
            calculateNumberFormatInfoHash = false;
            return numberFormatInfoHash;
        }

        #endregion
    }
}
