/*
 * AutoMapper type converters between DateTime and NodaTime Instant, each treating DateTime values
 * as UTC.
 */
using AutoMapper;
using NodaTime;
using System;

namespace Garvovex.JaldaRex.WebEngine
{
    public class ApiDateTimeTypeConverter : ITypeConverter<DateTime, Instant>
    {
        public Instant Convert(DateTime source, Instant destination, ResolutionContext context)
        {
            // This relabels the Kind without shifting the clock, so 09:00 Local maps to 09:00Z;
            // FromDateTimeUtc needs a Utc Kind.
            var sourceValue = DateTime.SpecifyKind(source, DateTimeKind.Utc);
            return Instant.FromDateTimeUtc(sourceValue);
        }
    }

    public class InstantTypeConverter : ITypeConverter<Instant, DateTime>
    {
        public DateTime Convert(Instant source, DateTime destination, ResolutionContext context)
        {
            var sourceValue = source;
            return sourceValue.ToDateTimeUtc();
        }
    }
}
