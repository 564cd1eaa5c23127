/*
 * Represents a user group recipient with timestamps and a member list. AddUser and RemoveUser
 * update both this list and User.Groups, and skip users already present or absent. The group side
 * owns the user_group_to_usr join table, so membership is persisted from Users.
 */
using System;
using System.Collections.Generic;
using FluentNHibernate.Mapping;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class UserGroup : Recipient, IHasLastUpdate
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public UserGroup()
        {
            this.Users = new List<User>();
        }

        public virtual DateTime Created { get; set; }
        public virtual DateTime LastUpdate { get; set; }

        public virtual IList<User> Users { get; set; }

        public virtual void AddUser(User user)
        {
            // Returning early keeps a user from being listed twice.
            if (Users.Contains(user))
            {
                return;
            }

            Users.Add(user);
            // This keeps the in-memory User.Groups in step. The mapping ignores that side because
            // it is inverse.
            user.Groups.Add(this);
        }

        public virtual void RemoveUser(User user)
        {
            if (!Users.Contains(user))
            {
                return;
            }

            Users.Remove(user);
            user.Groups.Remove(this);
        }
    }

    /// <summary>
    /// Class to map UserGroup field with the relative table in the database.
    /// </summary>
    internal class UserGroupMap : SubclassMap<UserGroup>
    {
        public UserGroupMap()
        {
            // The database supplies Created on insert. NHibernate never writes it.
            Map(x => x.Created).Not.Nullable().Generated.Insert().Default("current_timestamp").ReadOnly();
            Map(x => x.LastUpdate).Not.Nullable().Default("current_timestamp");
            Map(x => x.Enabled).Not.Nullable();
            Map(x => x.Deleted).Not.Nullable();
            // This side is not inverse, so its Users list produces the join rows.
            HasManyToMany(x => x.Users).Table("user_group_to_usr");
        }
    }
}
