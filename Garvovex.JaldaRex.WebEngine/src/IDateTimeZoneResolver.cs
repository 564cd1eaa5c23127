/*
 * Supplies a NodaTime DateTimeZone; Starter passes it to the view-model mapping setup.
 */
using NodaTime;

namespace Garvovex.JaldaRex.WebEngine
{
    public interface IDateTimeZoneResolver
    {
        DateTimeZone GetCurrentDateTimeZone();
    }
}
