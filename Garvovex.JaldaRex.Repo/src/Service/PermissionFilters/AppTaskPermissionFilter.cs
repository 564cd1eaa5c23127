/*
 * Limits app tasks to those whose App the current user may act on, handing the task's App id and
 * the four CRUD actions to the app-level base filter. GetQueryOver selects ids of tasks joined to
 * an App whose id is in the allowed-apps subquery.
 */
using System;
using System.Linq.Expressions;
using NHibernate.Criterion;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service.PermissionFilters
{
	public class AppTaskPermissionFilter<T> : CrudAppPermissionFilter<T> where T : AppTask
	{

		public delegate AppTaskPermissionFilter<T> Factory(ActionSection section);

		public AppTaskPermissionFilter(IAuthenticationService authenticationService, IAuthorizationService authorizationService, ActionSection section)
			: base(authenticationService, authorizationService, section, task => task.App.Id, ActionName.Create, ActionName.View, ActionName.Edit, ActionName.Delete)
		{
		}

		public override Expression<Func<T, object>> Expression
		{
			get { return task => task.Id; }
			set { }
		}

		protected override QueryOver<T> GetQueryOver(QueryOver<ResolvedAppPermission, ResolvedAppPermission> allowedApps)
		{
			return QueryOver.Of<T>().JoinQueryOver(task => task.App).WithSubquery.WhereProperty(a => a.Id).In(allowedApps).Select(a => a.Id);
		}
	}
}
