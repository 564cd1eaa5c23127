/*
 * User record with profile fields plus role names as plain strings and no Version field; it has no
 * constructor, so Roles stays null until assigned.
 */
using System;
using System.Collections.Generic;

namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class LoginUser
    {
        #region properties

        public Guid? Id { get; set; }

        public string Username { get; set; }

        public string Name { get; set; }

        public string Email { get; set; }

        public string Description { get; set; }

        public bool Enabled { get; set; }

        public IList<string> Roles { get; set; }

        public string Timezone { get; set; }

        public string Locale { get; set; }

        #endregion
    }
}
