/*
 * Limits Filter operations to those allowed through the filter's app, passing the App id selector
 * and the create, view, edit and delete actions to the base. The subquery selects ids of filters
 * whose app is among the allowed apps.
 */
using System;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.SqlCommand;
using Garvovex.JaldaRex.Repo.Mappings;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service.PermissionFilters
{
	public class FilterPermissionFilter : CrudAppPermissionFilter<Filter>
	{
		public FilterPermissionFilter(IAuthenticationService authenticationService, IAuthorizationService authorizationService) 
            : base(authenticationService, authorizationService, ActionSection.Filter, filter => filter.App.Id, ActionName.Create, 
			  ActionName.View, ActionName.Edit, ActionName.Delete)
		{
		}

        /// <summary>
        /// Pinned to the filter id to match the id projection of the subquery; assignments are
        /// ignored.
        /// </summary>
        public override System.Linq.Expressions.Expression<Func<Filter, object>> Expression
        {
            get => filter => filter.Id;
            set { }
        }

        protected override QueryOver<Filter> GetQueryOver(QueryOver<ResolvedAppPermission, ResolvedAppPermission> allowedApps)
        {
            return QueryOver.Of<Filter>()
                .JoinQueryOver(f => f.App)
                .WithSubquery
                .WhereProperty(a => a.Id).In(allowedApps)
                .Select(f => f.Id);
        }
    }
}
