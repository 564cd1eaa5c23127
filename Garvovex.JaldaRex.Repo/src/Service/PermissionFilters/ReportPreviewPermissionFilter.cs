/*
 * Limits published report previews to those the current user created and whose report belongs to
 * an app the user may use. The app is reached through the report, both in the selector passed to
 * the base and in the subquery.
 */
using System;
using System.Linq.Expressions;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service.PermissionFilters
{
    public class ReportPreviewPermissionFilter : CrudAppPermissionFilter<PublishedReport>
    {
        /// <summary>
        /// Unlike the report filter, the read action passed here is Preview rather than View.
        /// </summary>
        public ReportPreviewPermissionFilter(IAuthenticationService authenticationService, IAuthorizationService authorizationService) :
            base(authenticationService, authorizationService, ActionSection.PublishedReport, pr => pr.Report.App.Id, ActionName.Create, ActionName.Preview, ActionName.Edit, ActionName.Delete)
        {
        }

        public override Expression<Func<PublishedReport, object>> Expression {
            get { return (r => r.Id); }
            set { }
        }

        protected override NHibernate.Criterion.QueryOver<PublishedReport> GetQueryOver(NHibernate.Criterion.QueryOver<ResolvedAppPermission, ResolvedAppPermission> allowedApps)
        {
            // The user is fetched each time the query is built, so the subquery is tied to whoever
            // is signed in at that moment.
            var user = AuthenticationService.GetCurrentUser();
            var query = NHibernate.Criterion.QueryOver.Of<PublishedReport>().Where(pr => pr.User == user)
                                                     .JoinQueryOver(pr => pr.Report)
                                                     .JoinQueryOver(r => r.App)
                                                     .WithSubquery.WhereProperty(a => a.Id).In(allowedApps)
                                                     .Select(r => r.Id);
            return query;
        }
    }
}
