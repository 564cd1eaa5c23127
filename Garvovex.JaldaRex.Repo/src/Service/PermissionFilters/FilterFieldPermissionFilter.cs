/*
 * Limits access to filter fields according to the app their filter belongs to. The base class gets
 * the Filter section, a selector from a field to its filter's app id, and four action names, of
 * which only the second is View.
 */
using NHibernate;
using NHibernate.Criterion;
using Garvovex.JaldaRex.Repo.Model;
using System;
using System.Linq.Expressions;

namespace Garvovex.JaldaRex.Repo.Service.PermissionFilters
{
    public class FilterFieldPermissionFilter : CrudAppPermissionFilter<FilterField>
    {
        public FilterFieldPermissionFilter(IAuthenticationService authenticationService, IAuthorizationService authorizationService) : base(authenticationService, authorizationService, ActionSection.Filter, filterField => filterField.Filter.App.Id, ActionName.Edit, ActionName.View, ActionName.Edit, ActionName.Edit){ }

        public override Expression<Func<FilterField, object>> Expression
        {
            get
            {
                // The setter ignores assignments, so this getter always supplies the id selector.
                return filterField => filterField.Id;
            }

            set
            {
            }
        }

        protected override QueryOver<FilterField> GetQueryOver(QueryOver<ResolvedAppPermission, ResolvedAppPermission> allowedApps)
        {
            // Joins field to filter to app and keeps rows whose app id is in the allowed-apps
            // subquery.
            return QueryOver.Of<FilterField>()
                            .JoinQueryOver(ff => ff.Filter)
                            .JoinQueryOver(f => f.App)
                            .WithSubquery.WhereProperty(a => a.Id)
                            .In(allowedApps)
                            .Select(ff => ff.Id);
        }
    }
}
