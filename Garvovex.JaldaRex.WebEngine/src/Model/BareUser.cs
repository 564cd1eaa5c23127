/*
 * Plain user record with settable properties and no logic; compared with User it lacks
 * credentials, groups, roles and filters, and unlike LoginUser it carries Version.
 */
using System;

namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class BareUser
    {
        #region properties

        public Guid? Id { get; set; }

        public string Username { get; set; }

        public string Name { get; set; }

        public string Email { get; set; }

        public string Description { get; set; }

        public bool Enabled { get; set; }

        public int Version { get; set; }

        public string Timezone { get; set; }

        public string Locale { get; set; }

        #endregion
    }
}
