using NodaTime;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.Repo.Utils;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.WebEngine
{
    public class DateTimeZoneResolver : IDateTimeZoneResolver
    {
        private readonly IAuthenticationService _authenticationService;

        private readonly IDateTimeZoneProvider _dateTimeZoneProvider;

        public DateTimeZoneResolver(IAuthenticationService authenticationService, IDateTimeZoneProvider dateTimeZoneProvider)
        {
            _authenticationService = authenticationService;
            _dateTimeZoneProvider = dateTimeZoneProvider;
        }

        /// <summary>
        /// Returns the signed-in user's zone, or UTC when no user is signed in.
        /// </summary>
        public DateTimeZone GetCurrentDateTimeZone()
        {
            User user = _authenticationService.GetCurrentUser();

            if (user != null)
            {
                // GetZoneOrNull returns null for an unknown zone id, so a signed-in user
                // with a missing or bad Timezone falls back to UTC.
                DateTimeZone zone = user.Timezone != null ? _dateTimeZoneProvider.GetZoneOrNull(user.Timezone) : null;
                return zone ?? DateTimeZone.Utc;
            }

            return DateTimeZone.Utc;
        }
    }
}
