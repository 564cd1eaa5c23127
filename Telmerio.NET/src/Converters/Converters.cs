/*
 * Declares the COM-visible contracts for parsing text into dates and numbers under configurable
 * culture settings. The settings objects are separate from the converters, and each Try method
 * takes one through an optional parameter that defaults to null. IConverterInfo merges the date
 * and number settings into one object that can be passed to either converter. Disabling warning
 * 1591 stops the compiler from reporting missing XML documentation on these public members.
 */
#pragma warning disable 1591

using System;

namespace Telmerio.NET.Converters
{
    /// <summary>
    /// InterfaceIsDual lets COM clients call through either the vtable or IDispatch late binding.
    /// The fixed Guid is the interface ID that clients bind to, so changing it or reordering
    /// members breaks callers that are already compiled.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    [System.Runtime.InteropServices.Guid("A0A89737-351A-4B00-8AC0-44CD65F22430")]
    public interface IDateTimeConverterInfo
    {
        System.String AbbreviatedDayNames { get; set; }
        System.String AbbreviatedMonthNames { get; set; }
        System.String AMPMDesignators { get; set; }
        System.String DateSeparator { get; set; }
        System.String DayNames { get; set; }
        System.Int32 FirstDayOfWeek { get; set; }
        System.String FullDateTimePattern { get; set; }
        System.String LongDatePattern { get; set; }
        System.String LongTimePattern { get; set; }
        System.String MonthDayPattern { get; set; }
        System.String MonthNames { get; set; }
        System.String ShortDatePattern { get; set; }
        System.String ShortTimePattern { get; set; }
        System.String TimeSeparator { get; set; }
        System.String YearMonthPattern { get; set; }
        /// <summary>
        /// Clone returns a settings object, while CloneTo returns nothing and takes a
        /// caller-supplied destination, so it can only have an effect by setting that destination's
        /// members.
        /// </summary>
        IDateTimeConverterInfo Clone();
        void CloneTo(IDateTimeConverterInfo Destination);
        /// <summary>
        /// GetHashCode is declared on the interface so that COM clients, which see only interface
        /// members and not Object's, can call it.
        /// </summary>
        int GetHashCode();
    }
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    [System.Runtime.InteropServices.Guid("9DCB7A24-8B95-4724-91FD-AED8452D18E2")]
    public interface IDateTimeConverter
    {
        bool DateSeparatorActive { get; set; }
        System.String OptionalPartEnd { get; set; }
        System.String OptionalPartStart { get; set; }
        /// <summary>
        /// Replace returns an IDateTimeConverter, so calls can be chained, for example
        /// conv.Replace(a, b).Replace(c, d).
        /// </summary>
        IDateTimeConverter Replace(string From, string To);
        bool StringSupportActive { get; set; }
        bool TimeSeparatorActive { get; set; }
        /// <summary>
        /// Because ConverterInfo defaults to null, callers may omit it, and a COM client sees it as
        /// an optional argument.
        /// </summary>
        bool TryStringToDateTime(string Text, string Format, out System.DateTime Result, IDateTimeConverterInfo ConverterInfo = null);
    }
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    [System.Runtime.InteropServices.Guid("BF50CFAE-BF61-4CE3-8EB5-5DB4CCAC238C")]
    public interface INumberConverterInfo
    {
        Int32 CurrencyDecimalDigits { get; set; }
        System.String CurrencyDecimalSeparator { get; set; }
        System.String CurrencyGroupSeparator { get; set; }
        System.String CurrencySymbol { get; set; }
        Int32 NumberDecimalDigits { get; set; }
        System.String NumberDecimalSeparator { get; set; }
        System.String NumberGroupSeparator { get; set; }
        INumberConverterInfo Clone();
        void CloneTo(INumberConverterInfo Destination);
        int GetHashCode();
    }
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    [System.Runtime.InteropServices.Guid("94364E96-E3E7-471A-ADCB-F52ED9C1F091")]
    public interface INumberConverter
    {
        bool FormatUseNativeSeparators { get; set; }
        /// <summary>
        /// All three methods share the same Kind and ConverterInfo defaults and differ only in the
        /// result type: decimal, double or Int64.
        /// </summary>
        bool TryStringToDecimal(string Text, string Format, out decimal Result, ConversionKind Kind = ConversionKind.Number, INumberConverterInfo ConverterInfo = null);
        bool TryStringToFloat(string Text, string Format, out double Result, ConversionKind Kind = ConversionKind.Number, INumberConverterInfo ConverterInfo = null);
        bool TryStringToInteger(string Text, string Format, out System.Int64 Result, ConversionKind Kind = ConversionKind.Number, INumberConverterInfo ConverterInfo = null);
    }
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsDual)]
    [System.Runtime.InteropServices.Guid("3C2BB0BA-2FA1-4EE1-B4CC-E00BD2CADFFC")]
    public interface IConverterInfo : IDateTimeConverterInfo, INumberConverterInfo
    {
        /// <summary>
        /// Every member of both base interfaces is declared again with new because a COM client of
        /// an exported interface sees only the members declared on it, not inherited ones. An
        /// implementing class must still satisfy the base declarations too.
        /// </summary>
        new System.String AbbreviatedDayNames { get; set; }
        new System.String AbbreviatedMonthNames { get; set; }
        new System.String AMPMDesignators { get; set; }
        new System.String DateSeparator { get; set; }
        new System.String DayNames { get; set; }
        new System.Int32 FirstDayOfWeek { get; set; }
        new System.String FullDateTimePattern { get; set; }
        new System.String LongDatePattern { get; set; }
        new System.String LongTimePattern { get; set; }
        new System.String MonthDayPattern { get; set; }
        new System.String MonthNames { get; set; }
        new System.String ShortDatePattern { get; set; }
        new System.String ShortTimePattern { get; set; }
        new System.String TimeSeparator { get; set; }
        new System.String YearMonthPattern { get; set; }
        new Int32 CurrencyDecimalDigits { get; set; }
        new System.String CurrencyDecimalSeparator { get; set; }
        new System.String CurrencyGroupSeparator { get; set; }
        new System.String CurrencySymbol { get; set; }
        new Int32 NumberDecimalDigits { get; set; }
        new System.String NumberDecimalSeparator { get; set; }
        new System.String NumberGroupSeparator { get; set; }
        /// <summary>
        /// This Clone hides the two base Clone methods, which return different types. CloneTo needs
        /// no new modifier because its IConverterInfo parameter makes it an overload of the base
        /// versions.
        /// </summary>
        new IConverterInfo Clone();
        void CloneTo(IConverterInfo Destination);
    }
}
