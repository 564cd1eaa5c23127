/*
 * Paging and id-subset queries over published reports, plus a star toggle, a paged view of starred
 * reports only, and a history service for one report.
 */
using System;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface IReportPreviewService : IPagedService<PublishedReport>, ISubsetService<PublishedReport>
    {
        PublishedReport ToggleStar(Guid publishedReportId);
        DataPage<PublishedReport> GetDataPageForStarred(int page = 0, int pageSize = 50, System.Collections.Generic.IList<System.Collections.Generic.KeyValuePair<string, bool>> sorting = null, params QueryFilter[] filters);
        IReportPreviewHistoryService GetHistoryService(Guid reportId);
    }
}
