/*
 * Data shapes for roles: BareRole carries a role's flat fields, SecurityRole repeats them and adds
 * its Actions and Apps lists, and Action describes one operation with a section and sort index.
 */
using System;
using System.Collections.Generic;

namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class BareRole
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Enabled { get; set; }
        public bool HasAllActions { get; set; }
        public bool HasAllApps { get; set; }
        public bool IsSystemRole { get; set; }
    }

    /// <summary>
    /// SecurityRole does not inherit BareRole, so a field added to one must be added to the other
    /// by hand.
    /// </summary>
    public class SecurityRole
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Enabled { get; set; }
        public bool HasAllActions { get; set; }
        public bool HasAllApps { get; set; }
        public bool IsSystemRole { get; set; }
        /// <summary>
        /// Action resolves to this namespace's Action class rather than System.Action, because the
        /// enclosing namespace takes precedence over the using System import.
        /// </summary>
        public IList<Action> Actions { get; set; }
        public IList<App> Apps { get; set; }
    }

    public class Action
    {
        public Guid Id { get; set; }
        public string Section { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int SortIndex { get; set; }
    }
}
