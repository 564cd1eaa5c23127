/*
 * Lists the reports whose stored template tree refers to one data connection, fixed per service
 * instance, as title-ordered pages. Every report is loaded through the session, sorted by title,
 * and each template tree is parsed and searched for the connection id. The matches are then sliced
 * in memory, by page number in GetDataPage or by row offset in GetDataList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Utils;
using Garvovex.Printing.Trees;
using ActionName = Garvovex.JaldaRex.Repo.Model.ActionName;

namespace Garvovex.JaldaRex.Repo.Service {
    public class DataConnectionReportsService : BaseService, IDataConnectionReportsService, IPagedService<Report> {
        private readonly Guid _connectionId;
        private readonly ITemplateTreeUtils _ttUtils;

        
        public DataConnectionReportsService(
            ISessionManager sessionManager,
            ITemplateTreeUtils ttUtils,
            Guid connectionId) : base(
                sessionManager
            ) {
            _ttUtils = ttUtils;
            _connectionId = connectionId;
        }

        public DataPage<Report> GetDataPage(int page = 0, int pageSize = 100, IList<KeyValuePair<string, bool>> sorting = null,
            QueryFilter[] filters = null) {

            
            // Sorting by title happens in the query. The in-memory filter and slicing keep that
            // order, so every page comes out sorted by title.
            var finalQuery = GetSession().QueryOver<Report>().OrderBy(r => r.Title).Asc.List();
            
            // Page is zero-based; Total counts all matches, not only this page.
            var matches = finalQuery.Where(ReportUsesConnection).ToList();
            // For example, page 2 with pageSize 100 skips 200 matches and returns matches 200 to
            // 299.
            var result = matches.Skip(page * pageSize).Take(pageSize).ToList();
            
            return new DataPage<Report> {Result = result, Total = matches.Count};
        }

        public DataPage<Report> GetDataList(int offset = 0, int limit = 50, IList<KeyValuePair<string, bool>> sorting = null,
            params QueryFilter[] filters) {
            // Same selection as GetDataPage, counted in rows from offset.
            var finalQuery = GetSession().QueryOver<Report>().OrderBy(r => r.Title).Asc.List();
            var matches = finalQuery.Where(ReportUsesConnection).ToList();
            // For example, offset 30 with limit 50 returns matches 30 to 79.
            var result = matches.Skip(offset).Take(limit).ToList();

            return new DataPage<Report> {Result = result, Total = matches.Count};
        }

        private bool ReportUsesConnection(Report report) {

            // Reports without a template tree never match and are not parsed.
            if (string.IsNullOrEmpty(report.TemplateTree)) {

                return false;
            }

            TemplateTree ttree = _ttUtils.ToTemplateTree(report.TemplateTree);
            // Each call parses every report's tree again, so the cost grows with the total number
            // of reports, not with the page size.
            return _ttUtils.GetAllConnectionIds(ttree).Contains(_connectionId);
        }




    }


}
