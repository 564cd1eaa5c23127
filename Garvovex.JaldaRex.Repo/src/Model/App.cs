/*
 * Holds an application's settings and its child collections, and keeps both sides of each
 * relationship in step. The Add overloads append a child and point it back at this App, and
 * AddRole and RemoveRole update the role's Apps list along with Roles. The constructor starts the
 * four backing lists and Roles empty, so callers can add to them on a new instance. Folders,
 * DataConnections, Filters and Conditions have protected setters, so outside code can change their
 * contents but cannot replace the lists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Garvovex.JaldaRex.Common;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class App : IHasLastUpdate
    {
        private IList<DataConnection> _connections;
        private IList<Filter> _filters;
        private IList<AppFolder> _folders;
        private IList<Condition> _conditions;

        public App()
        {
            _filters = new List<Filter>();
            _connections = new List<DataConnection>();
            _folders = new List<AppFolder>();
            _conditions = new List<Condition>();
            Roles = new List<Role>();
        }

        public virtual Guid Id { get; set; }

        public virtual int Version { get; set; }

        public virtual string Name { get; set; }

        public virtual string Description { get; set; }

        public virtual DateTime Created { get; set; }

        public virtual DateTime LastUpdate { get; set; }

        public virtual bool Enabled { get; set; }

        public virtual bool Deleted { get; set; }

        public virtual IList<Role> Roles { get; set; }

        public virtual SmtpConfiguration SmtpConfiguration { get; set; }

        public virtual IList<AppTask> AppTasks { get; set; }

        public virtual IList<Report> Reports { get; set; }

        public virtual IList<AppFolder> Folders
        {
            get { return _folders; }
            protected set { _folders = value; }
        }

        public virtual IList<DataConnection> DataConnections
        {
            get { return _connections; }
            protected set { _connections = value; }
        }

        public virtual IList<Filter> Filters
        {
            get { return _filters; }
            protected set { _filters = value; }
        }

        public virtual IList<Condition> Conditions
        {
            get { return _conditions; }
            protected set { _conditions = value; }
        }

        /// <summary>
        /// Setting connection.App after the insert keeps the child's reference to its owning App in
        /// step with the list; the folder and filter overloads below do the same.
        /// </summary>
        public virtual void Add(DataConnection connection)
        {
            DataConnections.Add(connection);
            connection.App = this;
        }

        public virtual void Add(AppFolder folder)
        {
            Folders.Add(folder);
            folder.App = this;
        }

        public virtual void Add(Filter filter)
        {
            Filters.Add(filter);
            filter.App = this;
        }

        /// <summary>
        /// Unlike RemoveRole, there is no Contains check here, so adding the same role twice lists
        /// it twice in Roles.
        /// </summary>
        public virtual void AddRole(Role role)
        {
            Roles.Add(role);
            role.Apps.Add(this);
        }

        /// <summary>
        /// Returns early when the role is not in Roles, which leaves role.Apps untouched; otherwise
        /// it removes the role from Roles and this App from role.Apps.
        /// </summary>
        public virtual void RemoveRole(Role role)
        {
            if (!Roles.Contains(role))
                return;
            Roles.Remove(role);
            role.Apps.Remove(this);
        }
    }
}
