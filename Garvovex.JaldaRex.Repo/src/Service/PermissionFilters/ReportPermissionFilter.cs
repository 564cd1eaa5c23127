/*
 * Restricts reports to those in an app the current user holds report permissions on. It uses the
 * same pattern as the data connection filter: an app-id selector for single reports and an app
 * subquery for lists.
 */
using System;
using System.Linq.Expressions;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service.PermissionFilters
{
    public class ReportPermissionFilter : CrudAppPermissionFilter<Report>
    {
        public ReportPermissionFilter(IAuthenticationService authenticationService, IAuthorizationService authorizationService) :
            base(authenticationService, authorizationService, ActionSection.Report, report => report.App.Id, ActionName.Create, ActionName.View, ActionName.Edit, ActionName.Delete)
        {
        }
        
        public override Expression<Func<Report, object>> Expression {
            get { return (report => report.Id); }
            set { }
        }

        protected override NHibernate.Criterion.QueryOver<Report> GetQueryOver(NHibernate.Criterion.QueryOver<ResolvedAppPermission, ResolvedAppPermission> allowedApps)
        {
            // The join switches the context to App, so the Select projects the app's id rather
            // than the report's.
            return NHibernate.Criterion.QueryOver.Of<Report>().JoinQueryOver(r => r.App).WithSubquery.WhereProperty(a => a.Id).In(allowedApps)
                                            .Select(a => a.Id);
        }
    }
}
