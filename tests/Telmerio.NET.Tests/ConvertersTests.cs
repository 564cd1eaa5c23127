/*
 * Tests parsing text into dates and numbers through pattern strings. DateTimeConverter takes a
 * chain of Replace calls that map pattern tokens, so a Delphi-style pattern becomes a .NET one,
 * and square brackets mark a part that may be missing. NumberConverter reads group and decimal
 * separators from a NumberConverterInfo. A failed parse returns false and leaves the out value at
 * its default: DateTime.MinValue or 0.
 */
using System;
using Telmerio.NET.Converters;
using Xunit;

namespace Telmerio.NET.Tests
{
    public class ConvertersTests
    {
        // A Delphi date pattern (mm month, nn minutes, hh 24-hour) mapped through Replace, with an
        // optional time part.
        private static DateTimeConverter DelphiDates()
            => new DateTimeConverter().Replace("mm", "MM").Replace("nn", "mm").Replace("hh", "HH");

        [Fact]
        public void DateRoundTripsThroughDelphiPatternWithOptionalPart()
        {
            var converter = DelphiDates();
            var value = new DateTime(2026, 12, 24, 18, 30, 0);

            // "[ hh:nn]" is optional, so the same pattern accepts text both with and without the
            // time.
            Assert.True(converter.TryStringToDateTime(value.ToString("dd/MM/yyyy HH:mm"), "dd/mm/yyyy[ hh:nn]", out var withTime));
            Assert.Equal(value, withTime);
            Assert.True(converter.TryStringToDateTime(value.ToString("dd/MM/yyyy"), "dd/mm/yyyy[ hh:nn]", out var dateOnly));
            Assert.Equal(value.Date, dateOnly);
        }

        [Fact]
        public void BadDateIsRefusedWithMinValue()
        {
            var converter = DelphiDates();

            // 31 February fails the calendar check, not the pattern match.
            Assert.False(converter.TryStringToDateTime("31/02/2026", "dd/mm/yyyy", out var result));
            Assert.Equal(DateTime.MinValue, result);
            // The failure is cached and answered the same way again.
            Assert.False(converter.TryStringToDateTime("31/02/2026", "dd/mm/yyyy", out result));
        }

        [Fact]
        public void EachConverterParsesWithItsOwnSettings()
        {
            Assert.True(DelphiDates().TryStringToDateTime("05/03/2026", "dd/mm/yyyy", out var delphi));
            Assert.Equal(new DateTime(2026, 3, 5), delphi);
            // Without the replacements "mm" stays minutes.
            Assert.True(new DateTimeConverter().TryStringToDateTime("05/03/2026", "dd/mm/yyyy", out var plain));
            // Here "05/03/2026" reads as day 5, minute 3, and the month, not being in the pattern,
            // defaults to January.
            Assert.Equal(new DateTime(2026, 1, 5, 0, 3, 0), plain);
        }

        [Fact]
        public void DateNamesComeFromTheConverterInfo()
        {
            // Month names are a semicolon-separated list in calendar order, so "Mart", the third
            // entry, parses as March.
            var info = new DateTimeConverterInfo { MonthNames = "Ocak;Subat;Mart;Nisan;Mayis;Haziran;Temmuz;Agustos;Eylul;Ekim;Kasim;Aralik" };

            Assert.True(new DateTimeConverter().TryStringToDateTime("5 Mart 2026", "d MMMM yyyy", out var result, info));
            Assert.Equal(new DateTime(2026, 3, 5), result);
        }

        private static NumberConverterInfo German()
            => new NumberConverterInfo { NumberDecimalSeparator = ",", NumberGroupSeparator = ".", CurrencyDecimalSeparator = ",", CurrencyGroupSeparator = "." };

        [Fact]
        public void NumberRoundTripsThroughDelphiPattern()
        {
            var converter = new NumberConverter();
            var info = German();
            // The input is built with .NET formatting and German separators, so it matches what
            // the converter should accept.
            var text = 1234.5m.ToString("#,##0.00", new System.Globalization.NumberFormatInfo { NumberDecimalSeparator = ",", NumberGroupSeparator = "." });

            Assert.Equal("1.234,50", text);
            Assert.True(converter.TryStringToDecimal(text, "#,##0.00", out var d, ConversionKind.Number, info));
            Assert.Equal(1234.5m, d);
            Assert.True(converter.TryStringToFloat(text, "#,##0.00", out var f, ConversionKind.Number, info));
            Assert.Equal(1234.5, f);
            // Group separators are allowed for integers too: "1.234" with "." as group separator
            // is 1234.
            Assert.True(converter.TryStringToInteger("1.234", "#,##0", out var i, ConversionKind.Number, info));
            Assert.Equal(1234L, i);
        }

        [Fact]
        public void NativeSeparatorsInTheFormatAreRewritten()
        {
            // With native separators on, "." and "," in the format are taken as the German group
            // and decimal signs from the info, so "#.##0,00" acts like "#,##0.00".
            var converter = new NumberConverter { FormatUseNativeSeparators = true };

            Assert.True(converter.TryStringToDecimal("1.234,50", "#.##0,00", out var d, ConversionKind.Number, German()));
            Assert.Equal(1234.5m, d);
        }

        [Theory]
        [InlineData("1.234,5", "#,##0.00")] // formats back as 1.234,50
        [InlineData("12x4", "")]             // a stripped character fails a format-less parse
        public void BadNumberIsRefusedWithDefault(string text, string format)
        {
            // A refused number always comes back as 0, whichever check failed.
            Assert.False(new NumberConverter().TryStringToDecimal(text, format, out var d, ConversionKind.Number, German()));
            Assert.Equal(0m, d);
        }
    }
}
