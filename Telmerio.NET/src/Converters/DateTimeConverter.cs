/*
 * Parses text into a DateTime against a custom format in which text between the optional-part
 * markers may be present or absent. TryStringToDateTime first checks a per-instance result cache,
 * then a per-instance table of converters keyed by the raw format. On a miss it rewrites the
 * format according to the quoting flags and the chained replacements, then fetches or builds a
 * DateTimeFormatConverter from a static table shared by all instances. That converter expands the
 * format into candidate exact formats and tries them in order of past success. Changing any
 * setting or adding a replacement drops both instance caches.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Telmerio.NET.Converters
{
    public class DateTimeConverter : MarshalByRefObject, IDateTimeConverter
    {
        /// <summary>
        /// Shared by all instances and keyed by markers plus the escaped and replaced format, so
        /// instances share a converter only when their settings compile to the same format.
        /// </summary>
        private static Dictionary<string, DateTimeFormatConverter> formatConverters = new Dictionary<string, DateTimeFormatConverter>();

        /// <summary>
        /// When false, quotes and backslashes in a format are rewritten so that they match as
        /// literal characters.
        /// </summary>
        private bool stringSupportActive = false;
        /// <summary>
        /// When false, '/' is wrapped in single quotes so it matches only a slash and not the
        /// culture's date separator.
        /// </summary>
        private bool dateSeparatorActive;
        /// <summary>
        /// When false, ':' is wrapped in single quotes so it matches only a colon and not the
        /// culture's time separator.
        /// </summary>
        private bool timeSeparatorActive;

        /// <summary>
        /// Maps the markers plus the raw format to its converter, so repeat calls skip the
        /// rewriting.
        /// </summary>
        private Dictionary<string, DateTimeFormatConverter> localConverters = new Dictionary<string, DateTimeFormatConverter>();

        /// <summary>
        /// Starts as identity; Replace wraps it so substitutions run in the order they were added.
        /// </summary>
        private Func<string, string> replace = (i) => i;

        private string optionalPartStart = "[";
        private string optionalPartEnd = "]";

        /// <summary>
        /// Keyed by text, markers plus format, and 0; only parses without an info object are
        /// cached.
        /// </summary>
        ConverterCache<Tuple<string, string, int>, Tuple<bool, DateTime>> resultCache = new ConverterCache<Tuple<string, string, int>, Tuple<bool, DateTime>>();

        public DateTimeConverter()
        {

        }

        /// <summary>
        /// Both caches are replaced with new ones. The static formatConverters table is kept,
        /// because its key is the rewritten format, which already differs when the settings differ.
        /// </summary>
        private void ResetLocalConverters()
        {
            localConverters = new Dictionary<string, DateTimeFormatConverter>();
            resultCache = new ConverterCache<Tuple<string, string, int>, Tuple<bool, DateTime>>();
        }

        /// <summary>
        /// Failures are recorded as well as successes, so a repeated unparsable input is answered
        /// from the cache without parsing again.
        /// </summary>
        private bool AddResultToCache(Tuple<string, string, int> key, DateTimeFormatConverter converter, IDateTimeConverterInfo dateTimeConverterInfo, out DateTime Result)
        {
            bool re = converter.TryStringToDateTime(key.Item1, dateTimeConverterInfo, out Result);
            if (dateTimeConverterInfo == null)
                resultCache.AddResult(key, Tuple.Create(re, Result));
            return re;
        }

        public bool TryStringToDateTime(string Text, string Format, out DateTime Result, IDateTimeConverterInfo ConverterInfo = null)
        {
            // key1 holds the format as given, not as rewritten, so it cannot tell flag or
            // replacement settings apart; every setter therefore clears localConverters.
            string key1 = OptionalPartStart.ToString() + OptionalPartEnd.ToString() + Format;
            Tuple<string, string, int> key = (ConverterInfo != null)
                                            ? Tuple.Create(Text, key1, ConverterInfo.GetHashCode())
                                            : Tuple.Create(Text, key1, 0);

            Tuple<bool, DateTime> cached;
            // Calls that pass an info object skip the result cache and always parse.
            if (ConverterInfo == null && resultCache.TryGetCachedResult(key, out cached))
            {
                Result = cached.Item2;
                return cached.Item1;
            }

            if (localConverters.TryGetValue(key1, out DateTimeFormatConverter converter))
            {
                return AddResultToCache(key, converter, ConverterInfo, out Result);
            }

            if (!StringSupportActive)
            {
                // Fresh GUID strings serve as placeholders that cannot occur in the format, so
                // already escaped sequences survive the quote replacements below.
                string dblBackSlash = Guid.NewGuid().ToString();
                string escDblQuote = Guid.NewGuid().ToString();

                Format = Format.Replace(@"\\",  dblBackSlash)
                                .Replace(@"\""", escDblQuote);

                // Bare quotes are escaped first and the placeholders restored afterwards. For
                // example, an input \" becomes \\\", a literal backslash then a literal quote,
                // while a bare " becomes \", a literal quote.
                Format = Format.Replace(@"""",     @"\""")
                                .Replace(@"'",      @"\'")
                                .Replace(escDblQuote,   @"\\\""")
                                .Replace(dblBackSlash,  @"\\\\");
            }

            if (!DateSeparatorActive)
            {
                // Example: "dd/MM" becomes "dd'/'MM", which accepts only a slash between day and
                // month.
                Format = Format.Replace("/", "'/'");
            }

            if (!TimeSeparatorActive)
            {
                Format = Format.Replace(":", "':'");
            }

            // Replacements run after quoting. So Replace('-', '/') turns "dd-MM" into "dd/MM",
            // where the unquoted '/' stands for the culture's date separator.
            Format = replace(Format);

            string key2 = OptionalPartStart.ToString() + OptionalPartEnd.ToString() + Format;
            // The static table is shared across instances, so access is locked. A converter found
            // here may be parsing for several instances at once, which is why its formats array is
            // also locked.
            lock (formatConverters)
            {
                if (!formatConverters.TryGetValue(key2, out converter))
                {
                    converter = new DateTimeFormatConverter(Format, OptionalPartStart, OptionalPartEnd);
                    formatConverters.Add(key2, converter);
                }
            }
            // Stored under key1, so the next call with the same raw format skips the rewriting.
            localConverters.Add(key1, converter);
            return AddResultToCache(key, converter, ConverterInfo, out Result);
        }

        /// <summary>
        /// Chains onto earlier replacements; each runs on the result of the ones before it.
        /// </summary>
        public DateTimeConverter Replace(char From, char To)
        {
            // The current chain is captured in a local so the new lambda calls the previous
            // function instead of itself.
            Func<string, string> prereplace = replace;
            replace = (i) => prereplace(i).Replace(From, To);
            // Converters already built used the old chain, so they are dropped.
            ResetLocalConverters();

            return this;
        }

        /// <summary>
        /// String replacements are ordinal and case-sensitive. A null or empty From is not checked
        /// here; string.Replace throws on it when the chain runs during a later parse.
        /// </summary>
        public DateTimeConverter Replace(string From, string To)
        {
            Func<string, string> prereplace = replace;
            replace = (i) => prereplace(i).Replace(From, To);
            ResetLocalConverters();

            return this;
        }

        IDateTimeConverter IDateTimeConverter.Replace(string From, string To)
            => Replace(From, To);

        public string OptionalPartStart
        {
            get
            {
                
                return optionalPartStart;
            }

            set
            {
                optionalPartStart = value;
                // The markers are part of both cache keys, so old entries could not be found
                // again; the reset discards them.
                ResetLocalConverters();
            }
        }

        public string OptionalPartEnd
        {
            get
            {
                return optionalPartEnd;
            }

            set
            {
                optionalPartEnd = value;
                ResetLocalConverters();
            }
        }

        public bool StringSupportActive
        {
            get
            {
                return stringSupportActive;
            }

            set
            {
                stringSupportActive = value;
                ResetLocalConverters();
            }
        }

        public bool DateSeparatorActive
        {
            get
            {
                return dateSeparatorActive;
            }

            set
            {
                dateSeparatorActive = value;
                ResetLocalConverters();
            }
        }

        public bool TimeSeparatorActive
        {
            get
            {
                return timeSeparatorActive;
            }

            set
            {
                timeSeparatorActive = value;
                ResetLocalConverters();
            }
        }

        /// <summary>
        /// Holds every exact format derived from one rewritten format, each with a count of
        /// successful parses.
        /// </summary>
        class DateTimeFormatConverter
        {
            struct DateTimeFormatInfo
            {
                public string Format;
                /// <summary>
                /// The elements are structs held in an array, so formats[i].SuccessRatio++ updates
                /// the element in place.
                /// </summary>
                public int SuccessRatio;
            }

            DateTimeFormatInfo[] formats;

            /// <summary>
            /// Example with markers "[" and "]": "[dd]MM" splits into "" and "dd]MM". The second
            /// piece yields "MM", "]MM", "ddMM" and "dd]MM". Prefixing each with or without "["
            /// gives eight candidates, among them "MM", "ddMM" and "[dd]MM".
            /// </summary>
            public DateTimeFormatConverter(string Format, string OptionalPartStart, string OptionalPartEnd)
            {
                string[] raw = Format.Split(new[] { OptionalPartStart }, StringSplitOptions.None);
                var parts = raw.Select(p => GenerateAllFormats(p.Split(new[] { OptionalPartEnd }, StringSplitOptions.None), 0, OptionalPartEnd, true).ToArray()).ToArray();

                formats = GenerateAllFormats(parts, 0, OptionalPartStart).Select(ff => new DateTimeFormatInfo() { Format = ff, SuccessRatio = 0 }).ToArray();
            }

            /// <summary>
            /// Takes piece 0 as is and each later piece both with and without Sep in front, then
            /// concatenates every combination in order and removes duplicates.
            /// </summary>
            private static IEnumerable<string> GenerateAllFormats(string[][] Tokens, int Pos, string Sep)
            {
                IEnumerable<string> cur = (Pos == 0)
                                            ? Tokens[0]
                                            : Tokens[Pos].Select(t => new[] { t, Sep + t }.Cast<string>()).Aggregate((a, b) => a.Concat(b)).Distinct();

                if (Pos == Tokens.Length - 1)
                {
                    return cur;
                }
                else
                {
                    IEnumerable<string> nextTokens = GenerateAllFormats(Tokens, Pos + 1, Sep);

                    return cur.Select(lt => nextTokens.Select(nt => lt + nt))
                              .Aggregate((a, b) => a.Concat(b))
                              .Distinct();
                }
            }

            private static IEnumerable<string> GenerateAllFormats(string[] Tokens, int Pos, string Sep, bool Inverted)
            {
                // A piece without an end marker has nothing optional and is returned unchanged.
                if (Tokens.Length <= 1)
                {
                    return Tokens;
                }

                if (!Inverted)
                {
                    // Walks forward. Every token after the first may be dropped, replaced by Sep,
                    // kept, or kept with Sep before it.
                    string[] cur = (Pos == 0)
                                                ? new[] { Tokens[0] }
                                                : new[] { "", Sep.ToString(), Tokens[Pos], Sep + Tokens[Pos] };

                    if (Pos == Tokens.Length - 1)
                    {
                        return cur;
                    }
                    else
                    {
                        IEnumerable<string> nextTokens = GenerateAllFormats(Tokens, Pos + 1, Sep, false);

                        return cur.SelectMany(lt => nextTokens, (lt, t) => lt + t)
                                  .Distinct();
                    }
                }
                else
                {
                    // Walks from the last token back to the first. The last token is always kept,
                    // and each earlier token may be dropped, replaced by Sep, kept, or kept with
                    // Sep after it.
                    var posInverted = Tokens.Length - Pos - 1;

                    string[] cur = (Pos == 0)
                                                ? new[] { Tokens[posInverted] }
                                                : new[] { "", Sep.ToString(), Tokens[posInverted], Tokens[posInverted] + Sep };

                    if (posInverted == 0)
                    {
                        return cur;
                    }
                    else
                    {
                        IEnumerable<string> nextTokens = GenerateAllFormats(Tokens, Pos + 1, Sep, true);

                        // t + lt places the candidates for the earlier tokens before the current
                        // one, which restores left-to-right order.
                        return cur.SelectMany(lt => nextTokens, (lt, t) => t + lt)
                                  .Distinct();
                    }
                }
            }

            public bool TryStringToDateTime(string Text, IDateTimeConverterInfo ConverterInfo, out DateTime Result)
            {
                Result = DateTime.MinValue;

                // Array.Sort sorts in place, so the locked array object stays the same while the
                // order changes.
                lock (formats)
                for (int i = 0; i < formats.Length; i++)
                {
                    // A null provider, either from no info or from one that is not an
                    // IFormatProvider, makes TryParseExact use the current culture.
                    if (DateTime.TryParseExact(Text, formats[i].Format, ConverterInfo as IFormatProvider, System.Globalization.DateTimeStyles.None, out Result))
                    {
                        formats[i].SuccessRatio++;

                        // Sorts by count, highest first, so the most successful format is tried
                        // first on later calls; Array.Sort is not stable, so formats with equal
                        // counts may swap places.
                        Array.Sort(formats, (a, b) => b.SuccessRatio - a.SuccessRatio);

                        return true;
                    }
                }

                // No candidate matched; Result holds DateTime.MinValue, which TryParseExact sets
                // on failure.
                return false;
            }
        }
    }
}
