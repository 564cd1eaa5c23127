using AutoMapper;
using NodaTime;
using System;

namespace Garvovex.JaldaRex.WebEngine
{
    /// <summary>
    /// In <see cref="ApiLocalDateTime"/> DateTime are in UTC.
    /// In <see cref="LocalDateTime"/> DateTime are in the user Time Zone.
    /// </summary>
    public class LocalDateTimeTypeConverter : ITypeConverter<LocalDateTime, DateTime>
    {
        private readonly IDateTimeZoneResolver _dateTimeZoneResolver;

        public LocalDateTimeTypeConverter(IDateTimeZoneResolver dateTimeZoneResolver) 
        {
            _dateTimeZoneResolver = dateTimeZoneResolver;
        }

        public DateTime Convert(LocalDateTime source, DateTime destination, ResolutionContext context)
        {
            // An absent date (default LocalDateTime, year 1) stays absent: shifted by a zone east
            // of UTC it would fall before DateTime.MinValue.
            if (source == default(LocalDateTime))
                return DateTime.MinValue;
            DateTimeZone dateTimeZone = _dateTimeZoneResolver.GetCurrentDateTimeZone();
            // Leniently resolves gaps and overlaps: a time skipped by a clock change is moved
            // forward, and an ambiguous time takes the earlier offset, so no exception is thrown.
            var instant = dateTimeZone.AtLeniently(source);
            
            // The result has DateTimeKind.Utc; for example, 14:00 local in UTC+2 becomes 12:00.
            return instant.ToDateTimeUtc();
        }
    }
}
