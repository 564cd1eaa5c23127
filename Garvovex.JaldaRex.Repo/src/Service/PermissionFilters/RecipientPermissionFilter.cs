/*
 * Applies User-section global permissions for create, view, edit and delete to Recipient entities,
 * keyed by each recipient's Id. The Expression setter discards any assigned value.
 */
using System;
using System.Linq.Expressions;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service.PermissionFilters
{
    public class RecipientPermissionFilter : CrudGlobalPermissionFilter<Recipient>
    {
        public RecipientPermissionFilter(IAuthenticationService authenticationService, IAuthorizationService authorizationService)
            : base(authenticationService, authorizationService, ActionSection.User, ActionName.Create, ActionName.View, ActionName.Edit, ActionName.Delete)
        {
        }

        public override Expression<Func<Recipient, object>> Expression 
        {
            get { return user => user.Id; }
            set { }
        }
    }
}
