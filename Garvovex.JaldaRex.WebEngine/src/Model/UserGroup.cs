/*
 * Defines two group records with the same fields; UserGroup adds a member list of BareUser, and
 * BareUserGroup is the form that User holds in its Groups list.
 */
using NodaTime;
using System;
using System.Collections.Generic;

namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class BareUserGroup
    {
        #region properties

        public Guid Id { get; set; }

        public virtual int Version { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public bool Enabled { get; set; }

        public bool Deleted { get; set; }

        public string OriginalRef { get; set; }

        /// <summary>
        /// NodaTime's LocalDateTime stores a date and time with no time zone or offset.
        /// </summary>
        public LocalDateTime LastUpdate { get; set; }

        #endregion
    }

    public class UserGroup
    {
        #region properties

        public Guid Id { get; set; }

        public virtual int Version { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public bool Enabled { get; set; }

        public bool Deleted { get; set; }

        public string OriginalRef { get; set; }

        public LocalDateTime LastUpdate { get; set; }

        public IList<BareUser> Users { get; set; }

        #endregion
    }
}
