/*
 * Provides an abstract IFormatProvider base, remotable through MarshalByRefObject, whose
 * subclasses must supply GetFormat and can use content-based hash helpers for NumberFormatInfo and
 * DateTimeFormatInfo. Each helper starts at 17 and folds in one property at a time as hash * 31 +
 * value, so the order of the calls is part of the result. Array-valued properties go through the
 * nested comparer, so arrays with equal elements add the same value even when they are different
 * instances.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Telmerio.NET.Converters
{

    /// <summary>
    /// Base class for all converters
    /// Provides simple caching
    /// </summary>
    public abstract class BaseConverterInfo : MarshalByRefObject, IFormatProvider
    {

        /// <summary>
        /// Equality and hashing for arrays by their elements rather than by reference, usable as a
        /// dictionary comparer for array keys.
        /// </summary>
        protected sealed class ArrayEqualityComparer<T> : EqualityComparer<T[]>
        {
            private static readonly EqualityComparer<T> elementComparer = EqualityComparer<T>.Default;


            public override bool Equals(T[] first, T[] second)
            {
                // Reference equality also covers the case where both arguments are null.
                if (first == second)
                {
                    return true;
                }
                // Only one side can be null here, so the arrays cannot match.
                if (first == null || second == null)
                {
                    return false;
                }
                // Arrays of different lengths are rejected before any element is compared.
                if (first.Length != second.Length)
                {
                    return false;
                }
                // Elements are compared pairwise in order with the default comparer for T.
                return first.SequenceEqual(second, elementComparer);
            }

            public override int GetHashCode(T[] array)
            {
                // A null array hashes to 0, while an empty array yields the seed 17.
                if (array == null) { return 0; }

                // AsOrdered keeps the element order, so the result depends on position: for
                // element hashes a and b it is (17 * 31 + a) * 31 + b.
                return array.AsParallel().AsOrdered().Select(e => elementComparer.GetHashCode(e)).Aggregate<int, int>(17, (hash, elementHash) =>
                {
                    return hash * 31 + elementHash;
                });

            }
        }

        /// <summary>
        /// Boxed values and strings passed to hashObject are hashed by their own GetHashCode
        /// through this comparer.
        /// </summary>
        private static readonly EqualityComparer<object> objectComparer = EqualityComparer<object>.Default;
        private static readonly ArrayEqualityComparer<string> stringArrayComparer = new ArrayEqualityComparer<string>();
        private static readonly ArrayEqualityComparer<int> intArrayComparer = new ArrayEqualityComparer<int>();
        /// <summary>
        /// A change to any listed property usually changes the result, and instances with identical
        /// settings give equal hashes. The hash can wrap on overflow in an unchecked context.
        /// </summary>
        protected static int GetHashCode(NumberFormatInfo numberFormatInfo)
        {
            int hash = 17;
            // Both lambdas capture the local hash and update it on every call, so the property
            // lines below must keep their order to keep hashes stable.
            Action<object> hashObject = (obj) => hash = hash * 31 + objectComparer.GetHashCode(obj);
            Action<int> hashInt = (hashToAdd) => hash = hash * 31 + hashToAdd;

            hashObject(numberFormatInfo.CurrencyDecimalDigits);
            hashObject(numberFormatInfo.CurrencyDecimalSeparator);
            hashObject(numberFormatInfo.CurrencyGroupSeparator);
            // Group sizes are an int array, so its content hash is folded in directly rather than
            // the array reference's hash.
            hashInt(intArrayComparer.GetHashCode(numberFormatInfo.CurrencyGroupSizes));
            hashObject(numberFormatInfo.CurrencyNegativePattern);
            hashObject(numberFormatInfo.CurrencyPositivePattern);
            hashObject(numberFormatInfo.CurrencySymbol);
            hashObject(numberFormatInfo.DigitSubstitution);
            hashObject(numberFormatInfo.NaNSymbol);
            hashInt(stringArrayComparer.GetHashCode(numberFormatInfo.NativeDigits));
            hashObject(numberFormatInfo.NegativeInfinitySymbol);
            hashObject(numberFormatInfo.NegativeSign);
            hashObject(numberFormatInfo.NumberDecimalDigits);
            hashObject(numberFormatInfo.NumberDecimalSeparator);
            hashObject(numberFormatInfo.NumberGroupSeparator);
            hashInt(intArrayComparer.GetHashCode(numberFormatInfo.NumberGroupSizes));
            hashObject(numberFormatInfo.NumberNegativePattern);
            hashObject(numberFormatInfo.PercentDecimalDigits);
            hashObject(numberFormatInfo.PercentDecimalSeparator);
            hashObject(numberFormatInfo.PercentGroupSeparator);
            hashInt(intArrayComparer.GetHashCode(numberFormatInfo.PercentGroupSizes));
            hashObject(numberFormatInfo.PercentNegativePattern);
            hashObject(numberFormatInfo.PercentPositivePattern);
            hashObject(numberFormatInfo.PercentSymbol);
            hashObject(numberFormatInfo.PerMilleSymbol);
            hashObject(numberFormatInfo.PositiveInfinitySymbol);
            hashObject(numberFormatInfo.PositiveSign);

            return hash;
        }

        /// <summary>
        /// Uses the same seed, multiplier and ordering rules as the NumberFormatInfo overload, so
        /// the property order below is also part of the result.
        /// </summary>
        protected static int GetHashCode(DateTimeFormatInfo dateTimeFormatInfo)
        {
            int hash = 17;
            Action<object> hashObject = (obj) => hash = hash * 31 + objectComparer.GetHashCode(obj);
            Action<int> hashInt = (hashToAdd) => hash = hash * 31 + hashToAdd;

            hashInt(stringArrayComparer.GetHashCode(dateTimeFormatInfo.AbbreviatedDayNames));
            hashInt(stringArrayComparer.GetHashCode(dateTimeFormatInfo.AbbreviatedMonthGenitiveNames));
            hashInt(stringArrayComparer.GetHashCode(dateTimeFormatInfo.AbbreviatedMonthNames));
            hashObject(dateTimeFormatInfo.AMDesignator);
            // Calendar is hashed by its own GetHashCode, not by comparing its settings.
            hashObject(dateTimeFormatInfo.Calendar);
            hashObject(dateTimeFormatInfo.CalendarWeekRule);
            hashObject(dateTimeFormatInfo.DateSeparator);
            hashInt(stringArrayComparer.GetHashCode(dateTimeFormatInfo.DayNames));
            hashObject(dateTimeFormatInfo.FirstDayOfWeek);
            hashObject(dateTimeFormatInfo.FullDateTimePattern);
            hashObject(dateTimeFormatInfo.LongDatePattern);
            hashObject(dateTimeFormatInfo.LongTimePattern);
            hashObject(dateTimeFormatInfo.MonthDayPattern);
            hashInt(stringArrayComparer.GetHashCode(dateTimeFormatInfo.MonthGenitiveNames));
            hashInt(stringArrayComparer.GetHashCode(dateTimeFormatInfo.MonthNames));
            hashObject(dateTimeFormatInfo.NativeCalendarName);
            hashObject(dateTimeFormatInfo.PMDesignator);
            hashObject(dateTimeFormatInfo.ShortDatePattern);
            hashInt(stringArrayComparer.GetHashCode(dateTimeFormatInfo.ShortestDayNames));
            hashObject(dateTimeFormatInfo.ShortTimePattern);
            hashObject(dateTimeFormatInfo.TimeSeparator);
            hashObject(dateTimeFormatInfo.YearMonthPattern);
            // The result includes only the properties listed above.
            return hash;
        }



        /// <summary>
        /// Constructs a new instance of the <see cref="BaseConverterInfo"/> class
        /// </summary>
        protected BaseConverterInfo()
        {

        }

        /// <summary>
        /// Subclasses decide which format object, if any, to return for the requested type.
        /// </summary>
        public abstract object GetFormat(Type formatType);
    }
}
