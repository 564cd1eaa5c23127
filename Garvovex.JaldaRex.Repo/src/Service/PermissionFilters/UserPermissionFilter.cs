/*
 * Grants create, view, edit and delete on users through the User section's global permissions, and
 * selects each user by Id.
 */
using System;
using System.Linq.Expressions;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service.PermissionFilters
{
    public class UserPermissionFilter : CrudGlobalPermissionFilter<User>
    {
        public UserPermissionFilter(IAuthenticationService authenticationService, 
            IAuthorizationService authorizationService) 
            : base(authenticationService, authorizationService, ActionSection.User, ActionName.Create, ActionName.View, ActionName.Edit, ActionName.Delete)
        {
        }

        public override Expression<Func<User, object>> Expression
        {
            get => user => user.Id;
            // Assignments are ignored, so the selector always remains the user Id.
            set { }
        }        
    }
}
