using AutoMapper;
using NodaTime;
using System;

namespace Garvovex.JaldaRex.WebEngine
{
    public class ApiDateTimeTypeConverter : ITypeConverter<DateTime, Instant>
    {
        public Instant Convert(ResolutionContext context)
        {
            var sourceValue = DateTime.SpecifyKind((DateTime) context.SourceValue, DateTimeKind.Utc);
            return Instant.FromDateTimeUtc(sourceValue);
        }
    }

    public class InstantTypeConverter : ITypeConverter<Instant, DateTime>
    {
        public DateTime Convert(ResolutionContext context)
        {
            var sourceValue = (Instant) context.SourceValue;
            return sourceValue.ToDateTimeUtc();
        }
    }
}
