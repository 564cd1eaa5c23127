/*
 * Specializes the parent/child service with users as parents and groups as children. It passes all
 * wiring through unchanged and only adds a check on bulk replacement.
 */
using System;
using System.Collections.Generic;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service.PermissionFilters;
using Garvovex.JaldaRex.Repo.Utils;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class CrudUserGroupService : CrudChildService<User, UserGroup>
    {
        public CrudUserGroupService(ISessionManager sessionManager,
            QueryUtils queryUtils,
            System.Linq.Expressions.Expression<Func<UserGroup, IEnumerable<User>>> parentExpression,
            Func<User, IEnumerable<UserGroup>> childResolver,
            Func<User, Action<UserGroup>> childRemover,
            Func<User, Action<UserGroup>> childAdder,
            ICrudPermissionFilter<User> crudPermissionFilter,
            ChildUpdatePermissionFilter<User> childUdpatePermissionFilter) 
            : base(sessionManager,queryUtils,parentExpression,childResolver,childRemover,childAdder,crudPermissionFilter,childUdpatePermissionFilter)
        {
        }

        /// <summary>
        /// Fetches every group id with Get before any change, so one unknown id fails the whole
        /// call with MalformedParameters and leaves the user's groups untouched. The base step uses
        /// Load and would not catch it. Because this check runs before the user lookup, a missing
        /// user with a bad group id reports the group.
        /// </summary>
        public override User UpdateChildren(Guid parentId, Guid[] childIds)
        {
            var session = GetSession();
            
            // all group must exist
            foreach (Guid childId in childIds)
            {
                UserGroup ug = session.Get<UserGroup>(childId);
                if (ug == null)
                {
                    throw new ServiceException($"Group with id {childId} not found",
                        ServiceExceptionCode.MalformedParameters);
                }
            }
           
           
            return base.UpdateChildren(parentId, childIds);
        }
    }
}
