/*
 * Pages the preview history of a published report for the signed-in user. The report named by the
 * injected id serves as a template, and the published reports with the same user, task, report,
 * output format and advanced settings are returned. Both paging styles share one query builder and
 * pass the permission filter to QueryUtils, which applies paging, sorting and filters.
 */
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service.PermissionFilters;
using Garvovex.JaldaRex.Repo.Utils;

using NHibernate;
using NHibernate.Criterion;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class ReportPreviewHistoryService : BaseService, IReportPreviewHistoryService, IPagedService<PublishedReport>
    {
        private readonly QueryUtils _queryUtils;
        private readonly IAuthenticationService _auth;
        private readonly ICrudPermissionFilter<PublishedReport> _permissionFilter;
        /// <summary>
        /// Id of the published report whose matching runs make up the history.
        /// </summary>
        private readonly System.Guid _publishedReportId;

        public ReportPreviewHistoryService(ISessionManager sessionManager, QueryUtils queryUtils, IAuthenticationService auth, System.Guid publishedReportId, ICrudPermissionFilter<PublishedReport> permissionFilter)
                : base(sessionManager)
        {
            _queryUtils = queryUtils;
            _auth = auth;
            _permissionFilter = permissionFilter;
            _publishedReportId = publishedReportId;
        }

        public DataPage<PublishedReport> GetDataPage(int page = 0, int pageSize = 50, System.Collections.Generic.IList<System.Collections.Generic.KeyValuePair<string, bool>> sorting = null, QueryFilter[] filters = null)
        {
            var pr = GetSession().Get<PublishedReport>(_publishedReportId);
            // An unknown id yields an empty page with a zero total, without running the history
            // query.
            if (pr == null)
            {
                return new DataPage<PublishedReport>
                           {
                               Result = new System.Collections.Generic.List<PublishedReport>(), 
                               Total = 0
                           };
            }
 
            return _queryUtils.GetDataPage(GetDataPageQuery(pr, sorting), page, pageSize, sorting, filters, _permissionFilter);
        }

        /// <summary>
        /// Same result as GetDataPage; offset and limit select the rows directly.
        /// </summary>
        public DataPage<PublishedReport> GetDataList(int offset = 0, int limit = 50, System.Collections.Generic.IList<System.Collections.Generic.KeyValuePair<string, bool>> sorting = null, QueryFilter[] filters = null)
        {
            var pr = GetSession().Get<PublishedReport>(_publishedReportId);
            // Same guard as in GetDataPage: a missing template report gives an empty result with a
            // zero total.
            if (pr == null)
            {
                return new DataPage<PublishedReport>
                {
                    Result = new System.Collections.Generic.List<PublishedReport>(), 
                    Total = 0
                };
            }

            return _queryUtils.GetDataList(GetDataPageQuery(pr, sorting), offset, limit, sorting, filters, _permissionFilter);
        }

        /// <summary>
        /// Builds the history query as an id subquery so the permission filter and paging can be
        /// applied to the outer query; newest first unless the caller sorts.
        /// </summary>
        private IQueryOver<PublishedReport, PublishedReport> GetDataPageQuery(PublishedReport pr, System.Collections.Generic.IList<System.Collections.Generic.KeyValuePair<string, bool>> sorting)
        {
            var session = GetSession();
            // The history is scoped to this user, so two users previewing the same report with the
            // same settings see separate histories.
            var currentUser = _auth.GetCurrentUser();
            var filterCondition = QueryOver.Of<PublishedReport>()
                .Where(t => t.User == currentUser)
                .And(t => t.TaskId == pr.TaskId)
                .And(r => r.Report.Id == pr.Report.Id)
                .And(r => r.OutputFormat == pr.OutputFormat)
                .And(r => r.AdvancedSettings == pr.AdvancedSettings)
                .Select(r => r.Id);

            // The alias variable is only named inside the lambda, which is how QueryOver
            // identifies the root alias; its value is never read.
            PublishedReport publishedReportAlias = null;
            var query = session.QueryOver(() => publishedReportAlias)
              .WithSubquery.WhereProperty(c => c.Id).In(filterCondition);
            // The default ordering applies only when the caller gives no sort keys. With one sort
            // entry, for example name ascending, no Created ordering is added and the caller's
            // sort is left to QueryUtils.
            return sorting == null || sorting.Count == 0 ? query.OrderBy(r => r.Created).Desc : query;
        }
    }
}
