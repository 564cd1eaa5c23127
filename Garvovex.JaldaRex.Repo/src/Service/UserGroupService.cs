/*
 * Applies user-group rules on top of BaseCrudService. A group name may not match any other
 * Recipient's name. Deletion first detaches every user, and update copies fields and membership
 * onto the stored group.
 */
namespace Garvovex.JaldaRex.Repo.Service
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Garvovex.JaldaRex.Repo.Model;
    using Garvovex.JaldaRex.Repo.Service.PermissionFilters;

    public class UserGroupService : BaseCrudService<UserGroup>, IUserGroupService
    {
        public UserGroupService(ISessionManager sessionManager, Utils.QueryUtils queryUtils, ICrudPermissionFilter<UserGroup> permissionFilter) 
            : base(sessionManager, queryUtils, permissionFilter)
        {
        }

        /// <summary>
        /// Searches all Recipient rows, not only groups, and skips the given id. Example: group X
        /// saved again under its own name "Ops" matches only X, which is excluded, so the result is
        /// null.
        /// </summary>
        private Recipient FindDuplicateRecipient(Guid id, string name)
        {
            var session = GetSession();
            return session.QueryOver<Recipient>().Where(r => r.Name == name).Where(r => r.Id != id).SingleOrDefault();
        }

        /// <summary>
        /// A missing group returns null without reaching the base delete.
        /// </summary>
        protected override UserGroup OnDelete(Guid id)
        {
            var session = GetSession();
            UserGroup g = session.Get<UserGroup>(id);
            if (g == null)
            {
                return null;
            }

            // Copied to a list because RemoveUser changes g.Users while the loop runs.
            List<User> usersToRemove = g.Users.ToList();
            foreach (User u in usersToRemove)
            {
                g.RemoveUser(u);
            }
            return base.OnDelete(id);
        }

        public override UserGroup OnCreate(UserGroup g)
        {
            if (g == null)
            {
                throw new ServiceException("missing group details", ServiceExceptionCode.MalformedParameters);
            }

            var duplicateRecipient = FindDuplicateRecipient(g.Id, g.Name);
            if (duplicateRecipient != null)
            {
                throw new ServiceException("Duplicate Group Name", ServiceExceptionCode.DuplicateGroup);
            }

            return base.OnCreate(g);
        }

        /// <summary>
        /// Finds the stored group, checks for a name clash, copies four scalar fields, and rebuilds
        /// the user set by clearing and re-adding. It returns true without calling the base update.
        /// </summary>
        protected override bool OnUpdate(UserGroup g)
        {
            UserGroup eg = Get(g.Id);
            if (eg == null)
            {
                throw new ServiceException("group not found", ServiceExceptionCode.ResourceNotFound);
            }

            var duplicateRecipient = FindDuplicateRecipient(g.Id, g.Name);
            if (duplicateRecipient != null)
            {
                throw new ServiceException("Duplicate Group Name", ServiceExceptionCode.DuplicateGroup);
            }
            eg.Name = g.Name;
            eg.Description = g.Description;
            eg.Enabled = g.Enabled;
            eg.Deleted = g.Deleted;

            // The incoming users are read before eg.Users is cleared; if g and eg are the same
            // instance, clearing first would empty this source as well.
            var users = g.Users.ToList();
            var session = GetSession();
            
            eg.Users.Clear();
            
            foreach (var user in users)
            {
                // Load gives a reference by id without fetching, so unknown user ids are not
                // detected here.
                eg.AddUser(session.Load<User>(user.Id));
            }
            
            return true;
        }
    }
}
