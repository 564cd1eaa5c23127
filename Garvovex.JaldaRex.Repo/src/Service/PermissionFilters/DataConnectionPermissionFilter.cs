/*
 * Restricts data connections to those whose owning app the current user may act on. It gives the
 * shared app-permission base a way to reach each connection's app, and a subquery that joins
 * connections to their app and keeps only allowed apps.
 */
using System.Linq.Expressions;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service.PermissionFilters
{
    public class DataConnectionPermissionFilter : CrudAppPermissionFilter<DataConnection>
    {
        /// <summary>
        /// The selector maps a connection to its app's id. The four actions are passed in create,
        /// view, edit, delete order.
        /// </summary>
        public DataConnectionPermissionFilter(IAuthenticationService authenticationService, IAuthorizationService authorizationService) :
            base(authenticationService, authorizationService, ActionSection.Connection, cn => cn.App.Id, ActionName.Create, ActionName.View, ActionName.Edit, ActionName.Delete)
        {
        }
        
        public override Expression<System.Func<DataConnection, object>> Expression {
            get { return (app => app.Id); }
            set { }
        }

        protected override NHibernate.Criterion.QueryOver<DataConnection> GetQueryOver(NHibernate.Criterion.QueryOver<ResolvedAppPermission, ResolvedAppPermission> allowedApps)
        {
            // After the join, the query's context is App, so the WhereProperty and Select lambdas
            // refer to the app's id.
            return NHibernate.Criterion.QueryOver.Of<DataConnection>().JoinQueryOver(cn => cn.App)
                                              .WithSubquery.WhereProperty(a => a.Id).In(allowedApps)
                                              .Select(a => a.Id);
        }
    }
}
