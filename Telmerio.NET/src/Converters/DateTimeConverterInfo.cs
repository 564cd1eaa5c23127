/*
 * Holds editable date and time formatting data in a wrapped DateTimeFormatInfo and exposes it as
 * string and int properties, with each name array carried as one ';'-joined string. GetFormat
 * forwards to the wrapped object, so passing this object as a format provider applies these
 * settings to parsing. The name setters ignore null and wrong counts and keep the old names, while
 * the pattern and separator setters store "" for null. Clone copies the wrapped object, and
 * CloneTo copies through the string properties, so the destination's own checks apply.
 */
using System;
using System.Linq;

namespace Telmerio.NET.Converters
{
    public class DateTimeConverterInfo : BaseConverterInfo, IDateTimeConverterInfo
    {
        /// <summary>
        /// A name containing ';' changes the count after splitting, and the setter then ignores the
        /// whole value.
        /// </summary>
        const char sep = ';';

        System.Globalization.DateTimeFormatInfo datetimeInfo;

        /// <summary>
        /// Used by Clone to wrap a copy.
        /// </summary>
        private DateTimeConverterInfo(System.Globalization.DateTimeFormatInfo FormatInfo)
        {
            datetimeInfo = FormatInfo;
        }

        /// <summary>
        /// A new DateTimeFormatInfo is culture-independent and writable, so the setters can change
        /// it.
        /// </summary>
        public DateTimeConverterInfo()
            : this(new System.Globalization.DateTimeFormatInfo())
        {
        }

        public override object GetFormat(Type formatType)
            => datetimeInfo.GetFormat(formatType);

        public string AbbreviatedDayNames
        {
            // Example: the seven day names come back joined as one string, such as
            // "Sun;Mon;Tue;Wed;Thu;Fri;Sat".
            get => datetimeInfo.AbbreviatedDayNames.Aggregate((a, e) => a + sep + e);
            set
            {
                if (value == null)
                {
                    return;
                }

                string[] arr = value.Split(sep);

                // Exactly seven names are accepted, Sunday first.
                if (arr == null || arr.Length != 7)
                {
                    return;
                }

                datetimeInfo.AbbreviatedDayNames = arr;
            }
        }

        public string AbbreviatedMonthNames
        {
            get => datetimeInfo.AbbreviatedMonthNames.Aggregate((a, e) => a + sep + e);
            set
            {
                if (value == null)
                {
                    return;
                }

                string[] arr = value.Split(sep);

                if (arr == null)
                {
                    return;
                }
                else if (arr.Length == 12)
                {
                    // Twelve names get an empty thirteenth entry. The getter then returns thirteen
                    // entries ending in ";", and that string splits back into thirteen entries, so
                    // it can be set again.
                    var newArr = new string[13];
                    arr.CopyTo(newArr, 0);
                    newArr[12] = "";
                    arr = newArr;
                }
                else if (arr.Length != 13)
                {
                    return;
                }

                datetimeInfo.AbbreviatedMonthNames = arr;
                // The genitive names are made the same as the plain names, so formats in which the
                // day comes before the month use them as well.
                datetimeInfo.AbbreviatedMonthGenitiveNames = datetimeInfo.AbbreviatedMonthNames;
            }
        }

        public string AMPMDesignators
        {
            get => datetimeInfo.AMDesignator + sep + datetimeInfo.PMDesignator;
            set
            {
                // A value without ';' sets only the AM designator and keeps the PM designator.
                var arr = value.Split(sep);

                if (arr.Length == 0)
                {
                    return;
                }

                datetimeInfo.AMDesignator = arr[0];

                if (arr.Length > 1)
                {
                    datetimeInfo.PMDesignator = arr[1];
                }
            }
        }

        public string DateSeparator
        {
            get => datetimeInfo.DateSeparator;
            // Null is stored as "", so the getter never returns null.
            set => datetimeInfo.DateSeparator = value ?? "";
        }

        public string DayNames
        {
            get => datetimeInfo.DayNames.Aggregate((a, e) => a + sep + e);
            set
            {
                if (value == null)
                {
                    return;
                }

                string[] arr = value.Split(sep);

                if (arr == null || arr.Length != 7)
                {
                    return;
                }
                
                datetimeInfo.DayNames = arr;
            }
        }

        public int FirstDayOfWeek
        {
            get => (int)datetimeInfo.FirstDayOfWeek;
            // 0 is Sunday through 6 for Saturday; other values are passed to DateTimeFormatInfo,
            // which throws for them.
            set => datetimeInfo.FirstDayOfWeek = (DayOfWeek)value;
        }

        public string FullDateTimePattern
        {
            get => datetimeInfo.FullDateTimePattern;
            set => datetimeInfo.FullDateTimePattern = value ?? "";
        }

        public string LongDatePattern
        {
            get => datetimeInfo.LongDatePattern;
            set => datetimeInfo.LongDatePattern = value ?? "";
        }

        public string LongTimePattern
        {
            get => datetimeInfo.LongTimePattern;
            set => datetimeInfo.LongTimePattern = value ?? "";
        }

        public string MonthDayPattern
        {
            get => datetimeInfo.MonthDayPattern;
            set => datetimeInfo.MonthDayPattern = value ?? "";
        }

        public string MonthNames
        {
            get => datetimeInfo.MonthNames.Aggregate((a, e) => a + sep + e);
            set
            {
                if (value == null)
                {
                    return;
                }

                string[] arr = value.Split(sep);

                if (arr == null)
                {
                    return;

                }
                else if (arr.Length == 12)
                {
                    var newArr = new string[13];
                    arr.CopyTo(newArr, 0);
                    newArr[12] = "";
                    arr = newArr;
                }
                else if (arr.Length != 13)
                {
                    return;
                }

                datetimeInfo.MonthNames = arr;
                datetimeInfo.MonthGenitiveNames = datetimeInfo.MonthNames;
            }
        }

        public string ShortDatePattern
        {
            get => datetimeInfo.ShortDatePattern;
            set => datetimeInfo.ShortDatePattern = value ?? "";
        }

        public string ShortTimePattern
        {
            get => datetimeInfo.ShortTimePattern;
            set => datetimeInfo.ShortTimePattern = value ?? "";
        }

        public string TimeSeparator
        {
            get => datetimeInfo.TimeSeparator;
            set => datetimeInfo.TimeSeparator = value ?? "";
        }

        public string YearMonthPattern
        {
            get => datetimeInfo.YearMonthPattern;
            set => datetimeInfo.YearMonthPattern = value ?? "";
        }

        public IDateTimeConverterInfo Clone()
            => new DateTimeConverterInfo((System.Globalization.DateTimeFormatInfo)datetimeInfo.Clone());

        /// <summary>
        /// Each value goes through the destination's setters. Name lists with the wrong count are
        /// skipped there, and month lists round-trip because the getter returns thirteen entries.
        /// </summary>
        public void CloneTo(IDateTimeConverterInfo Destination)
        {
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
    }
}
