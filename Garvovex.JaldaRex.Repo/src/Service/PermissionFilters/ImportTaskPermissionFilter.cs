/*
 * Applies global CRUD permission checks, not tied to any app, under the UserImportTask section to
 * ImportFiltersAndRecipientsTask entities.
 */
using System;
using System.Linq.Expressions;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service.PermissionFilters
{
    public class ImportTaskPermissionFilter : CrudGlobalPermissionFilter<ImportFiltersAndRecipientsTask>
    {
        public ImportTaskPermissionFilter(IAuthenticationService authenticationService, IAuthorizationService authorizationService) : 
            base(authenticationService, authorizationService,
                ActionSection.UserImportTask, ActionName.Create, ActionName.View, ActionName.Edit, ActionName.Delete)
        { }

        /// <summary>
        /// The key expression always yields task.Id, and the setter discards any value assigned to
        /// it.
        /// </summary>
        public override Expression<Func<ImportFiltersAndRecipientsTask, object>> Expression { get => task => task.Id; set { } }
    }
}
