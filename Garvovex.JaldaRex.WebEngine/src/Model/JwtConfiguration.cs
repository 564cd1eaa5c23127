using System;

namespace Garvovex.JaldaRex.WebEngine.Model
{
    /// <summary>
    /// JWT login settings that name which claims carry the user identity.
    /// </summary>
    public class JwtConfiguration
    {
        public Guid Id { get; set; }
        /// <summary>
        /// Stored as text and checked nowhere in this class.
        /// </summary>
        public string Certificate { get; set; }
        public string Strategy { get; set; }

        /// <summary>
        /// The name of the claim containing the user id
        /// </summary>
        public string UserIdAttribute { get; set; }

        /// <summary>
        /// The name of the claim containing the user directory
        /// </summary>
        public string UserDirectoryAttribute { get; set; }

        /// <summary>
        /// The name of the claim containing the user email
        /// </summary>
        public string EmailAttribute { get; set; }
    }
}
