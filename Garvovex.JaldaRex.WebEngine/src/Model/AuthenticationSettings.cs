/*
 * Groups loosely typed, name-keyed authentication options with a JWT configuration.
 */
using System.Collections.Generic;

namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class AuthenticationSettings
    {
        public Dictionary<string, object> Auth { get; set; }
        public JwtConfiguration Jwt { get; set; }
    }
}
