/*
 * Validates submitted settings by requiring at least one of the two web authentication flags to be
 * true.
 */
using FluentNHibernate.Conventions;
using System.Collections.Generic;
using System.Linq;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class AuthSettingsValidator : ISettingsValidator
    {
        public void Validate(Dictionary<string, object> settings, List<string> errors)
        {
            // Flags missing from the dictionary count as off, so a save that omits both adds the
            // error.
            var numEnabled = settings
                .Where(g => g.Key.IsAny("web-auth-windows-enabled", "web-auth-jaldarex-enabled"))
                .Count(g => g.Value.Equals(true));

            if (numEnabled == 0)
            {
                errors.Add("No authentication method chosen");
            }
        }
    }
}
