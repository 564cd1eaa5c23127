/*
 * Grants create, view, edit and delete on user groups through the Group section's global
 * permissions, and selects each group by its Id.
 */
using System;
using System.Linq.Expressions;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service.PermissionFilters
{
    public class UserGroupPermissionFilter : CrudGlobalPermissionFilter<UserGroup>
    {
        public UserGroupPermissionFilter(IAuthenticationService authenticationService, 
            IAuthorizationService authorizationService) 
            : base(authenticationService, authorizationService, ActionSection.Group, ActionName.Create, ActionName.View, ActionName.Edit, ActionName.Delete)
        {
        }  

        public override Expression<Func<UserGroup, object>> Expression
        {
            get => @group => @group.Id;
            // The setter discards any value, so the selector always stays on the group Id.
            set { }
        }        
    }
}
