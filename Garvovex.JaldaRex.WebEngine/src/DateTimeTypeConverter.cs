/*
 * Converts a DateTime, read as UTC, into the wall-clock LocalDateTime of the zone that the
 * injected resolver reports for the current call, for use as an AutoMapper type converter.
 */
using AutoMapper;
using NodaTime;
using System;

namespace Garvovex.JaldaRex.WebEngine
{
    /// <summary>
    /// In <see cref="ApiLocalDateTime"/> DateTime are in UTC.
    /// In <see cref="LocalDateTime"/> DateTime are in the user Time Zone.
    /// </summary>
    public class DateTimeTypeConverter : ITypeConverter<DateTime, LocalDateTime>
    {
        private readonly IDateTimeZoneResolver _dateTimeZoneResolver;

        public DateTimeTypeConverter(IDateTimeZoneResolver dateTimeZoneResolver) 
        {
            _dateTimeZoneResolver = dateTimeZoneResolver;
        }

        public LocalDateTime Convert(DateTime source, LocalDateTime destination, ResolutionContext context)
        {
            DateTimeZone dateTimeZone = _dateTimeZoneResolver.GetCurrentDateTimeZone();
            // SpecifyKind relabels the value as UTC without shifting its ticks, because
            // Instant.FromDateTimeUtc accepts only Kind Utc.
            var sourceDateTimeWithKind = DateTime.SpecifyKind(source, DateTimeKind.Utc);
            Instant instant = Instant.FromDateTimeUtc(sourceDateTimeWithKind);
            var zdt = new ZonedDateTime(instant, dateTimeZone, CalendarSystem.Iso);

            return zdt.LocalDateTime;
        }
    }
}
