/*
 * Limits App access to apps the current user holds permissions on. It configures the app-scoped
 * base filter with the App section, app.Id as the app key, and the Create, View, Edit and Delete
 * actions.
 */
using System;
using System.Linq.Expressions;
using NHibernate.Criterion;
using NHibernate.Criterion.Lambda;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service.PermissionFilters
{
    public class AppPermissionFilter : CrudAppPermissionFilter<App>
    {
        public AppPermissionFilter(IAuthenticationService authenticationService, IAuthorizationService authorizationService) :
            base(authenticationService, authorizationService, ActionSection.App, app => app.Id, ActionName.Create, ActionName.View, ActionName.Edit, ActionName.Delete)
        { }


        /// <summary>
        /// Creation is checked as a section-wide permission because a new app has no id to scope it
        /// to.
        /// </summary>
        public override void CheckCreate(App obj)
        {
            AuthorizationService.CheckPermission(ActionSection, CreateActionName);
        }

        /// <summary>
        /// Always yields app.Id, and any assigned value is discarded.
        /// </summary>
        public override Expression<Func<App, object>> Expression { get => app => app.Id; set { } }

        /// <summary>
        /// The app is its own app key, so the filter selects App ids that appear in the
        /// allowed-permission subquery.
        /// </summary>
        protected override QueryOver<App> GetQueryOver(QueryOver<ResolvedAppPermission, ResolvedAppPermission> allowedApps)
        {
            return QueryOver.Of<App>().WithSubquery
                .WhereProperty(app => app.Id)
                .In(allowedApps).Select(a => a.Id);
        }
    }
}
