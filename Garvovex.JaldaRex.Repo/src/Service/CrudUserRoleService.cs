/*
 * Extends the generic parent–child service so that account checks follow each replacement of a
 * parent's children. UpdateChildren first confirms that every child id exists, then lets the base
 * service replace the children. After that it reloads the parent, asks the user service to check
 * admin users and, when the parent is a User, enforces the license's developer limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service.PermissionFilters;
using Garvovex.JaldaRex.Repo.Utils;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class CrudUserRoleService<TP, TC> : CrudChildService<TP, TC>
        where TP : class
        where TC : class
    {
        private readonly ILicenseService _licenseService;
        private readonly IUserService _userService;

        public CrudUserRoleService(ISessionManager sessionManager, QueryUtils queryUtils, Expression<Func<TC, IEnumerable<TP>>> parentExpression,
            Func<TP, IEnumerable<TC>> childResolver, Func<TP, Action<TC>> childRemover, Func<TP, Action<TC>> childAdder,
            ICrudPermissionFilter<TP> crudPermissionFilter, ChildUpdatePermissionFilter<TP> childUdpatePermissionFilter,
            ILicenseService licenseService,
            IUserService userService
            )
            : base(sessionManager, queryUtils, parentExpression, childResolver, childRemover, childAdder, crudPermissionFilter, childUdpatePermissionFilter)
        {
            _licenseService = licenseService;
            _userService = userService;
        }

        public override TP UpdateChildren(Guid parentId, Guid[] childIds)
        {
            var s = GetSession();
            // Every id is checked before the base update runs, so a single unknown id stops the
            // whole update. An empty array skips the loop.
            foreach (var cid in childIds)
            {
                var c = s.Get<TC>(cid);
                if (c == null)
                {
                    throw new ServiceException(String.Format("Role with id {0} not found", cid),
                        ServiceExceptionCode.MalformedParameters);
                }
            }

            var res = base.UpdateChildren(parentId, childIds);
            // The cast gives null when TP is not User, and CheckLicenseLimits then does nothing.
            var p = Get(parentId) as User;
            _userService.CheckAdminUsers();
            CheckLicenseLimits(p);
            return res;
        }
        
        private void CheckLicenseLimits(User user)
        {
            if (user != null)
            {
                // Example: with MaxDevelopers at 5, a user holding a developer or all-actions role
                // fails when the current count is 6 and passes when it is 5. Users without such
                // roles are never checked against the count.
                if (user.Roles.Any(r => r.IsDeveloper || r.HasAllActions) && _licenseService.GetCurrentDevelopersCount() > _licenseService.MaxDevelopers)
                {
                    throw new LicenseServiceException("Max Developers limit reached for this license", ServiceExceptionCode.MaxDevelopersExceeded, _licenseService.MaxDevelopers);
                }
            }
        }
    }
}
