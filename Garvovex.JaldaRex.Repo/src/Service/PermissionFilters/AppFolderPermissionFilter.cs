/*
 * Supplies CrudAppPermissionFilter with what it needs for AppFolder: the Destination action
 * section, a selector from a folder to its app's id, the four CRUD actions, an Expression naming
 * the folder Id, and a subquery built from the subquery of allowed apps.
 */
using System.Linq.Expressions;
using NHibernate.Criterion;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service.PermissionFilters
{
    public class AppFolderPermissionFilter : CrudAppPermissionFilter<AppFolder>
    {
        public AppFolderPermissionFilter(IAuthenticationService authenticationService, IAuthorizationService authorizationService)
            : base(authenticationService, authorizationService, ActionSection.Destination, appFolder => appFolder.App.Id, 
                  ActionName.Create, ActionName.View, ActionName.Edit, ActionName.Delete)
        {
        }

        public override Expression<System.Func<AppFolder, object>> Expression
        {
            get { return appFolder => appFolder.Id; }
            // Assignments are ignored, so the getter's folder-Id expression is always returned.
            set {}
        }

        protected override QueryOver<AppFolder> GetQueryOver(QueryOver<ResolvedAppPermission, ResolvedAppPermission> allowedApps)
        {
            // After JoinQueryOver, the lambdas' parameter is the joined App. Both the subquery
            // filter and the projection therefore use App.Id.
            return QueryOver.Of<AppFolder>()
                .JoinQueryOver(appFolder => appFolder.App)
                .WithSubquery.WhereProperty(a => a.Id).In(allowedApps)
                .Select(a => a.Id);
        }
    }
}
