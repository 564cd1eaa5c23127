/*
 * Supplies CrudAppPermissionFilter with what it needs for ConditionRule, which uses the same
 * Condition action section as conditions. A rule reaches its app through its condition, both in
 * the id selector and in the two-step join that GetQueryOver builds from the subquery of allowed
 * apps.
 */
using System.Linq.Expressions;
using NHibernate.Criterion;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service.PermissionFilters
{
    public class ConditionRulePermissionFilter : CrudAppPermissionFilter<ConditionRule>
    {
        public ConditionRulePermissionFilter(IAuthenticationService authenticationService, IAuthorizationService authorizationService)
            : base(authenticationService, authorizationService, ActionSection.Condition, rule => rule.Condition.App.Id, 
                  ActionName.Create, ActionName.View, ActionName.Edit, ActionName.Delete)
        {
        }

        public override Expression<System.Func<ConditionRule, object>> Expression
        {
            get { return rule => rule.Id; }
            // Assignments are ignored, so the getter's rule-Id expression is always returned.
            set {}
        }

        protected override QueryOver<ConditionRule> GetQueryOver(QueryOver<ResolvedAppPermission, ResolvedAppPermission> allowedApps)
        {
            // The joins go rule to Condition to App, and after the second join the filter and the
            // projection both act on App.Id.
            return QueryOver.Of<ConditionRule>()
                .JoinQueryOver(r => r.Condition)
                .JoinQueryOver(c => c.App)
                .WithSubquery.WhereProperty(a => a.Id).In(allowedApps)
                .Select(a => a.Id);
        }
    }
}
