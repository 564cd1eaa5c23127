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
                // GetZoneOrNull returns null for an unknown or null zone id, so a signed-in user
                // with a bad Timezone yields null rather than UTC; callers must handle null.
                return _dateTimeZoneProvider.GetZoneOrNull(user.Timezone);
            }

            return DateTimeZone.Utc;
        }
    }
}
