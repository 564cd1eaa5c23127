/*
 * Gathers profile, password fields, group and role lists, filters and directory-style details such
 * as company and office in one settable object; only the constructor has logic.
 */
using System;
using System.Collections.Generic;

namespace Garvovex.JaldaRex.WebEngine.Model
{
    /// <summary>
    /// DTO object for users to Create, Read, or Update 
    /// </summary>
    public class User
    {
        #region properties

        public Guid? Id { get; set; }

        public string Username { get; set; }

        public string Name { get; set; }

        public string Email { get; set; }

        public string Description { get; set; }

        public bool Enabled { get; set; }

        public string Folder { get; set; }

        public string SubFolder { get; set; }

        public int Version { get; set; }

        /// <summary>
        /// OldPassword, Password and ChangePassword are plain settable values; nothing here checks
        /// them against each other.
        /// </summary>
        public string OldPassword { get; set; }

        public string Password { get; set; }

        public bool ChangePassword { get; set; }

        public string DomainAccount { get; set; }

        /// <summary>
        /// The constructor leaves Groups and Roles null, so readers must handle a missing list,
        /// while Filters starts as an empty list.
        /// </summary>
        public IList<BareUserGroup> Groups { get; set; }

        public IList<UserRole> Roles { get; set; }

        public IList<BareFilter> Filters { get; set; }

        public bool IsAdmin { get; set; }

        public bool IsNtDomainUser { get; set; }

        public string Timezone { get; set; }

        public string Locale { get; set; }

        public string Nickname { get; set; }

        public string Title { get; set; }

        public string Company { get; set; }

        public string JobTitle { get; set; }

        public string Department { get; set; }

        public string Office { get; set; }

        #endregion

        public User()
        {
            Filters = new List<BareFilter>();
        }
    }
}
