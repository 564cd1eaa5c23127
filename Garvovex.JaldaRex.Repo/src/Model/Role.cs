/*
 * Role holds recipients, actions and apps; the recipient and app methods update both sides of each
 * link so the in-memory graph stays consistent, and RoleMapping writes the join tables from this
 * side.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class Role               
    {
        /// <summary>
        /// The lists start empty so the Add and Remove methods work on a role that has never been
        /// loaded.
        /// </summary>
        public Role()
        {
            Recipients = new List<Recipient>();
            Actions = new List<Action>();
            Apps = new List<App>();
        }

        public virtual Guid Id { get; set; }        
        public virtual string Name { get; set; }        
        public virtual string Description { get; set; }        
        public virtual bool Enabled { get; set; }        
        public virtual bool HasAllActions { get; set; }
        public virtual bool HasAllApps { get; set; }

        public virtual bool IsSystemRole { get; set; }

        public virtual IList<Recipient> Recipients { get; set; }
        public virtual IList<Action> Actions { get; set; }
        public virtual IList<App> Apps { get; set; }

        public virtual void AddRecipient(Recipient recipient)
        {
            // The Contains check makes adding the same recipient twice a no-op, so neither side
            // gets a duplicate.
            if (Recipients.Contains(recipient)) return;            
            Recipients.Add(recipient);
            recipient.Roles.Add(this);          
        }

        public virtual void RemoveRecipient(Recipient recipient)
        {
            // Removing a recipient that is not linked returns early and leaves the recipient's
            // roles untouched.
            if (!Recipients.Contains(recipient)) return;            
            Recipients.Remove(recipient);
            recipient.Roles.Remove(this);           
        }

        public virtual void AddAction(Action action)
        {
            Actions.Add(action);
        }

        public virtual void RemoveAction(Action action)
        {            
            if (!Actions.Contains(action)) return;
            Actions.Remove(action);
        }

        public virtual void AddApp(App app)
        {
            Apps.Add(app);
            app.Roles.Add(this);
        }

        public virtual void RemoveApp(App app)
        {
            if (!Apps.Contains(app)) return;
            Apps.Remove(app);            
            app.Roles.Remove(this);
        }


        /// <summary>
        /// Functional property to identify Manager Administrator role.
        /// </summary>
        /// <remarks>
        /// It's identified by having IsSystemRole property True and permissions (has_all_apps and has_all_actions) set.
        /// </remarks>
        public virtual bool IsSystemAdmin
        {
            // A system role with HasAllActions true but HasAllApps false is not a system admin;
            // all three flags must be set.
            get { return IsSystemRole && HasAllActions && HasAllApps; }
        }

        public virtual bool IsDeveloper
        {
            // True when at least one assigned action matches the Action.IsDeveloper predicate; a
            // role with no actions returns false even when HasAllActions is set.
            get { return Actions.Any(Action.IsDeveloper); }
        }

    }
}
