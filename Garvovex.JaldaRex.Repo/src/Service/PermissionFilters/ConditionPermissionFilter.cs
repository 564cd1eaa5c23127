/*
 * Supplies CrudAppPermissionFilter with what it needs for Condition: the Condition action section,
 * a selector from a condition to its app's id, the four CRUD actions, an Expression naming the
 * condition Id, and a subquery built from the subquery of allowed apps.
 */
using System.Linq.Expressions;
using NHibernate.Criterion;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service.PermissionFilters
{
    public class ConditionPermissionFilter : CrudAppPermissionFilter<Condition>
    {
        public ConditionPermissionFilter(IAuthenticationService authenticationService, IAuthorizationService authorizationService)
            : base(authenticationService, authorizationService, ActionSection.Condition, condition => condition.App.Id,
                  ActionName.Create, ActionName.View, ActionName.Edit, ActionName.Delete)
        {
        }

        public override Expression<System.Func<Condition, object>> Expression
        {
            get { return app => app.Id; }
            // Assignments are ignored, so the getter's Id expression is always returned.
            set {}
        }

        protected override QueryOver<Condition> GetQueryOver(QueryOver<ResolvedAppPermission, ResolvedAppPermission> allowedApps)
        {
            // After the join to App, the filter on the allowed-apps subquery and the projection
            // both act on App.Id.
            return QueryOver.Of<Condition>()
                .JoinQueryOver(c => c.App)
                .WithSubquery.WhereProperty(a => a.Id).In(allowedApps)
                .Select(a => a.Id);
        }
    }
}
