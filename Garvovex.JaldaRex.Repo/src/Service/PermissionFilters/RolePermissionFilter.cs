/*
 * Configures the global CRUD permission filter for Role entities, passing create, view, edit and
 * delete as its actions under the Security section.
 */
using System;
using System.Linq.Expressions;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service.PermissionFilters
{
    public class RolePermissionFilter : CrudGlobalPermissionFilter<Role>
    {
        public RolePermissionFilter(IAuthenticationService authenticationService, IAuthorizationService authorizationService)
             : base(authenticationService, authorizationService, ActionSection.Security, ActionName.Create, ActionName.View, ActionName.Edit, ActionName.Delete)
        {
        }

        public override Expression<Func<Role, object>> Expression
        {
            get { return role => role.Id; }
            // The setter discards assigned values, so Expression always returns role => role.Id.
            set { }
        }

    }
}
