/*
 * Serves the current user's published report previews from an NHibernate session: paged and offset
 * listings, starred-only listings, single lookups, id subsets, and toggling a star. Each read path
 * builds a QueryOver on PublishedReport under an alias. It pairs that with a correlated row-count
 * subquery over StarredPublishedReport matching the same user, report, task id, output format and
 * advanced settings. ResolveStarredAndProjectAndTransform then projects the rows into new
 * PublishedReport beans with Starred set from that count. Paging, sorting, filtering and the
 * permission restriction are handed to QueryUtils together with the injected permission filter.
 */
using System;
using System.Linq;
using Garvovex.JaldaRex.Repo.Model;
using NHibernate;
using NHibernate.Criterion;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using NHibernate.Transform;
using Garvovex.JaldaRex.Repo.Utils;
using Garvovex.JaldaRex.Repo.Service.PermissionFilters;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class ReportPreviewService : BaseService, IReportPreviewService, IPagedService<PublishedReport>, ISubsetService<PublishedReport>
    {
        /// <summary>
        /// Preview folder beside the executing assembly, under testdb/report/preview; the
        /// constructor creates it before any query runs.
        /// </summary>
        private readonly string _previewTmpPath =
            Path.Combine(
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                "testdb", "report", "preview");

        private readonly QueryUtils _queryUtils;
        private readonly IAuthenticationService _authenticationService;
        private readonly ICrudPermissionFilter<PublishedReport> _permissionFilter;

        public ReportPreviewService(
            ISessionManager sessionManager,
            QueryUtils queryUtils,
            IAuthenticationService authenticationService,
            ICrudPermissionFilter<PublishedReport> permissionFilter
        ) : base(sessionManager)
        {
            // CreateDirectory also builds the missing parent folders, so a fresh install with no
            // testdb folder still ends up with the full path.
            if (!Directory.Exists(_previewTmpPath))
            {
                Directory.CreateDirectory(_previewTmpPath);
            }

            _queryUtils = queryUtils;
            _authenticationService = authenticationService;
            _permissionFilter = permissionFilter;
        }

        public DataPage<PublishedReport> GetDataPage(
            int page = 0, int pageSize = 50,
            IList<KeyValuePair<string, bool>> sorting = null,
            QueryFilter[] filters = null)
        {
            // The listing keeps only the newest run per report, task, format and settings
            // combination, with Starred already projected.
            var query = GetDataPageQuery(out QueryOver<StarredPublishedReport> isStarred);

            // QueryUtils adds the filters, sorting, page window and permission restriction to the
            // prepared query.
            return _queryUtils.GetDataPage(query, page, pageSize, sorting, filters, _permissionFilter);
        }

        public DataPage<PublishedReport> GetDataList(
            int offset = 0, int limit = 50,
            IList<KeyValuePair<string, bool>> sorting = null,
            QueryFilter[] filters = null)
        {
            var query = GetDataPageQuery(out QueryOver<StarredPublishedReport> isStarred);
            return _queryUtils.GetDataList(query, offset, limit, sorting, filters, _permissionFilter);
        }

        public DataPage<PublishedReport> GetDataPageForStarred(int page = 0, int pageSize = 50, IList<KeyValuePair<string, bool>> sorting = null, QueryFilter[] filters = null)
        {
            var query = GetDataPageQuery(out QueryOver<StarredPublishedReport> isStarred);

            // Reads as 0 < count of matching stars, so only rows with at least one star for their
            // combination are kept before paging.
            query.WithSubquery.WhereValue(0).Lt(isStarred);

            return _queryUtils.GetDataPage(query, page, pageSize, sorting, filters, _permissionFilter);
        }

        /// <summary>
        /// The history service shares this service's session manager, query helper, authentication
        /// and permission filter, and is scoped to the given report id.
        /// </summary>
        public IReportPreviewHistoryService GetHistoryService(Guid reportId)
        {
            return new ReportPreviewHistoryService(GetSessionManager(), _queryUtils, _authenticationService,
                reportId, _permissionFilter);
        }

        public PublishedReport ToggleStar(Guid publishedReportId)
        {
            var session = GetSession();

            var currentUser = _authenticationService.GetCurrentUser();
            var pr = session.Get<PublishedReport>(publishedReportId);
            // Returns null when the row is missing, nobody is signed in, or the row belongs to
            // another user; ids are compared, not object references.
            if (pr == null || currentUser == null || pr.User.Id != currentUser.Id)
            {
                return null;
            }
            // This code assumes that the only type of the filter is the 
            // owner filter (which was checked above).
            _permissionFilter.CheckRead(pr);

            var result = pr;

            // A star is keyed by the combination of report, task, format and settings, not by the
            // published row, so one star covers every run with that combination.
            var isStarredCriteria = session.QueryOver<StarredPublishedReport>()
                .Where(sp => sp.User == currentUser)
                .And(sp => sp.Report.Id == pr.Report.Id)
                .And(sp => sp.TaskId == pr.TaskId)
                .And(sp => sp.OutputFormat == pr.OutputFormat)
                .And(sp => sp.AdvancedSettings == pr.AdvancedSettings);
            // SingleOrDefault relies on there being at most one star per user and combination,
            // which the insert below preserves by only adding when none was found.
            var starredReport = isStarredCriteria.SingleOrDefault();

            var starred = starredReport != null;

            if (starred)
            {
                session.Delete(starredReport);
            }
            else
            {
                // The new star copies the combination from the published row so later subqueries
                // match it on the same five fields.
                session.Save(new StarredPublishedReport
                {
                    User = _authenticationService.GetCurrentUser(),
                    Report = pr.Report,
                    TaskId = pr.TaskId,
                    OutputFormat = pr.OutputFormat,
                    AdvancedSettings = pr.AdvancedSettings,
                });
            }

            // The returned entity reports the state after the toggle: if a star existed it was
            // deleted and Starred becomes false, otherwise true.
            result.Starred = !starred;
            return result;
        }

        private IQueryOver<PublishedReport, PublishedReport> GetDataPageQuery(out QueryOver<StarredPublishedReport> isStarred)
        {
            var session = GetSession();
            PublishedReport publishedReportAlias = null;
            var currentUser = _authenticationService.GetCurrentUser();
            var query = session.QueryOver(() => publishedReportAlias);

            // Correlated subquery returning, for each outer row, the id of the user's newest row
            // with the same task, report, format and settings. For example, runs created at 9:00,
            // 10:00 and 11:00 with one combination yield only the 11:00 id.
            QueryOver<PublishedReport> ass = QueryOver.Of<PublishedReport>()
                    .OrderBy(r => r.Created).Desc
                    .Where(t => t.User == currentUser)
                    .And(t => t.TaskId == publishedReportAlias.TaskId)
                    .And(r => r.Report == publishedReportAlias.Report)
                    .And(r => r.OutputFormat == publishedReportAlias.OutputFormat)
                    .And(r => r.AdvancedSettings == publishedReportAlias.AdvancedSettings)
                    .Select(r => r.Id)
                    .Take(1);

            // Row count of the user's stars matching the outer row's combination; the caller reads
            // it as starred when it is above zero.
            isStarred = QueryOver.Of<StarredPublishedReport>()
                    .Where(sp => sp.User == currentUser)
                    .And(sp => sp.Report.Id == publishedReportAlias.Report.Id)
                    .And(sp => sp.TaskId == publishedReportAlias.TaskId)
                    .And(sp => sp.OutputFormat == publishedReportAlias.OutputFormat)
                    .And(sp => sp.AdvancedSettings == publishedReportAlias.AdvancedSettings)
                    .ToRowCountQuery();

            // Keeping only rows whose id equals the newest id collapses each combination to its
            // latest run.
            query.WithSubquery.WhereProperty(c => c.Id).Eq(ass);

            // The projection is applied to the passed query object itself, so the returned value
            // is not needed here.
            ResolveStarredAndProjectAndTransform(query, isStarred);

            return query;
        }

        private IQueryOver<PublishedReport, PublishedReport> ResolveStarredAndProjectAndTransform(
            IQueryOver<PublishedReport, PublishedReport> q, QueryOver<StarredPublishedReport> isStarred
        )
        {
            // The alias only supplies property names for the projection; AliasToBean fills new
            // PublishedReport objects from them. Properties not listed, such as User, Report and
            // TaskId, stay at their defaults in the results.
            PublishedReport projectionAlias = null;
            q.SelectList(list => list
                .Select(p => p.Id).WithAlias(() => projectionAlias.Id)
                .Select(p => p.Description).WithAlias(() => projectionAlias.Description)
                .Select(p => p.Title).WithAlias(() => projectionAlias.Title)
                .Select(p => p.OutputFormat).WithAlias(() => projectionAlias.OutputFormat)
                .Select(p => p.AdvancedSettings).WithAlias(() => projectionAlias.AdvancedSettings)
                .Select(p => p.Created).WithAlias(() => projectionAlias.Created)
                .Select(p => p.Status).WithAlias(() => projectionAlias.Status)
                .Select(p => p.File).WithAlias(() => projectionAlias.File)
                .Select(p => p.Error).WithAlias(() => projectionAlias.Error)
                .Select(Projections.Conditional(
                        Restrictions.Gt(Projections.SubQuery(isStarred), 0),
                        Projections.Constant(true),
                        Projections.Constant(false)
                    ).WithAlias(() => projectionAlias.Starred)
                )
            ).TransformUsing(Transformers.AliasToBean<PublishedReport>());

            return q;
        }

        /// <summary>
        /// Checks ownership and read permission on the loaded entity, then queries the same id
        /// again so the result carries the projected Starred flag.
        /// </summary>
        public PublishedReport Get(Guid publishedReportId)
        {
            var session = GetSession();
            PublishedReport publishedReportAlias = null;

            var currentUser = _authenticationService.GetCurrentUser();
            var pr = session.Get<PublishedReport>(publishedReportId);
            // Returns null when the row is missing or its User is not the same object as the
            // current user.
            if (pr == null || ((object)pr.User != (object)currentUser))
            {
                return null;
            }

            _permissionFilter.CheckRead(pr);

            // Same row as pr, fetched again through the projection so it is returned as a bean
            // rather than the session entity.
            var report = session.QueryOver(() => publishedReportAlias)
                .Where(t => t.Id == publishedReportId);

            var isStarred = QueryOver.Of<StarredPublishedReport>()
                .Where(sp => sp.User == currentUser)
                .And(sp => sp.Report.Id == publishedReportAlias.Report.Id)
                .And(sp => sp.TaskId == publishedReportAlias.TaskId)
                .And(sp => sp.OutputFormat == publishedReportAlias.OutputFormat)
                .And(sp => sp.AdvancedSettings == publishedReportAlias.AdvancedSettings)
                .ToRowCountQuery();

            ResolveStarredAndProjectAndTransform(report, isStarred);

            return report.SingleOrDefault();
        }

        /// <summary>
        /// Returns the requested ids with Starred resolved and no paging, so Total is the count of
        /// matching ids that pass the permission filter.
        /// </summary>
        public DataPage<PublishedReport> GetIds(Guid[] ids)
        {
            var session = GetSession();
            PublishedReport publishedReportAlias = null;
            var currentUser = _authenticationService.GetCurrentUser();

            var query = session.QueryOver(() => publishedReportAlias)
                .Where(Restrictions.In(Projections.Id(), ids));

            var isStarred = QueryOver.Of<StarredPublishedReport>()
                .Where(sp => sp.User == currentUser)
                .And(sp => sp.Report.Id == publishedReportAlias.Report.Id)
                .And(sp => sp.TaskId == publishedReportAlias.TaskId)
                .And(sp => sp.OutputFormat == publishedReportAlias.OutputFormat)
                .And(sp => sp.AdvancedSettings == publishedReportAlias.AdvancedSettings)
                .ToRowCountQuery();

            ResolveStarredAndProjectAndTransform(query, isStarred);

            // The permission filter is applied as an IN subquery on its expression, and only when
            // one was injected.
            if (_permissionFilter != null)
            {
                query.WithSubquery.WhereProperty(_permissionFilter.Expression)
                    .In(_permissionFilter.SubQuery);
            }

            // Both futures are batched and run in a single round trip when the first of them is
            // enumerated.
            var results = query.Future();
            var total = query.ToRowCountQuery().Future<int>();

            return new DataPage<PublishedReport>
            {
                Result = results.ToList(),
                Total = total.FirstOrDefault()
            };
        }

        /// <summary>
        /// Pages through every row except the given ids; unlike GetDataPage it does not collapse
        /// runs to the newest per combination, and the permission filter supplied to QueryUtils is
        /// the only restriction on rows.
        /// </summary>
        public DataPage<PublishedReport> NotIds(Guid[] ids, int page = 0, int pageSize = 50,
            IList<KeyValuePair<string, bool>> sorting = null,
            QueryFilter[] filters = null)
        {
            var session = GetSession();
            PublishedReport publishedReportAlias = null;
            var currentUser = _authenticationService.GetCurrentUser();

            var query = session.QueryOver(() => publishedReportAlias)
                .Where(!Restrictions.In(Projections.Id(), ids));

            var isStarred = QueryOver.Of<StarredPublishedReport>()
                .Where(sp => sp.User == currentUser)
                .And(sp => sp.Report.Id == publishedReportAlias.Report.Id)
                .And(sp => sp.TaskId == publishedReportAlias.TaskId)
                .And(sp => sp.OutputFormat == publishedReportAlias.OutputFormat)
                .And(sp => sp.AdvancedSettings == publishedReportAlias.AdvancedSettings)
                .ToRowCountQuery();

            ResolveStarredAndProjectAndTransform(query, isStarred);

            return _queryUtils.GetDataPage(query, page, pageSize, sorting, filters, _permissionFilter);
        }
    }
}
