using System;
using System.Collections.Generic;

namespace Garvovex.JaldaRex.Repo.Model
{
    /// <summary>
    /// Recipient is an entity who receive publications
    /// </summary>
    /// <seealso cref="UserGroup" />
    /// <seealso cref="User" />
    public class Recipient
    {
        /// <summary>
        /// Backing fields let NHibernate replace the lists while callers cannot through the
        /// protected setters.
        /// </summary>
        private IList<PublishReportTaskRecipient> _taskRecipients;
        private IList<FilterToRecipient> _filters;

        /// <summary>
        /// Default ctor
        /// </summary>
        public Recipient()
        {  
            Roles           = new List<Role>();
            _filters         = new List<FilterToRecipient>();
            _taskRecipients  = new List<PublishReportTaskRecipient>();
        }

        /// <summary>
        /// Identifies uniquely a recipient
        /// </summary>
        public virtual Guid Id { get; set; }

        /// <summary>
        /// Unique name of recipient
        /// </summary>
        public virtual string Name { get; set; }

        /// <summary>
        /// Recipient description
        /// </summary>
        public virtual string Description { get; set; }

        /// <summary>
        /// Version for concurrency control
        /// </summary>
        public virtual int Version { get; set; }
        
        /// <summary>
        /// True if recipient is enabled to receive otherwise false
        /// </summary>
        public virtual bool Enabled { get; set; }

        /// <summary>
        /// <c>true</c> if object is logical deleted
        /// </summary>
        public virtual bool Deleted { get; set; }

        /// <summary>
        /// Collection of roles asssociated to recipient
        /// </summary>
        public virtual IList<Role> Roles { get; set; }

        /// <summary>
        /// collection of tasks assigned
        /// </summary>
        public virtual IList<PublishReportTaskRecipient> PublishReportTaskRecipients
        {
            get { return _taskRecipients; }
            protected set { _taskRecipients = value; }
        }

        /// <summary>
        /// Collection of filters
        /// </summary>
        public virtual IList<FilterToRecipient> Filters
        {
            get { return _filters; }
            protected set { _filters = value; }
        }

        /// <summary>
        /// true if this object is an instance of UserGroup otherwise false
        /// </summary>
        public virtual bool IsGroup
        {
            get
            {
                // Exact type check, so a subclass of UserGroup or a lazy-loading proxy reports
                // false.
                var isGroup = GetType() == typeof(UserGroup);
                return isGroup;
            }
        }

        /// <summary>
        /// true if this object is an instance of User otherwise false
        /// </summary>
        public virtual bool IsUser
        {
            get
            {
                // Exact type check, so a proxy or subclass of User reports false.
                var isUser = GetType() == typeof(User);
                return isUser;
            }
        }

        /// <summary>
        /// Add filter to collection filters
        /// </summary>
        /// <param name="filter"></param>
        public virtual void AddRecipientFilter(FilterToRecipient filter)
        {
            // Duplicate filter associations are ignored; the back reference is set only on a real
            // add.
            if (Filters.Contains(filter))
            {
                return;
            }

            Filters.Add(filter);
            filter.Recipient = this;
        }


        /// <summary>
        /// Removes filter from collection filters
        /// </summary>
        /// <param name="filter"></param>
        public virtual void RemoveRecipientFilter(FilterToRecipient filter)
        {
            // The association's Recipient reference is not cleared here.
            Filters.Remove(filter);
        }

        /// <summary>
        /// Add a role to collection roles
        /// </summary>
        /// <param name="role"></param>
        public virtual void AddRole(Role role)
        {
            // Both sides of the role link are updated together, and a role already present is
            // skipped.
            if (Roles.Contains(role)) return;
            Roles.Add(role);
            role.Recipients.Add(this);
        }

        /// <summary>
        /// Remove role from collection roles
        /// </summary>
        /// <param name="role"></param>
        public virtual void RemoveRole(Role role)
        {
            // Removing a role that is not assigned does nothing to either side.
            if (!Roles.Contains(role)) return;
            Roles.Remove(role);
            role.Recipients.Remove(this);
        }
    }
}
