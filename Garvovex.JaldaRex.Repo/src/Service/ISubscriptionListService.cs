/*
 * Pages publish report tasks in separate personal and corporate views. Unlike the inherited paging
 * methods, these have no defaults and take filters as a plain array.
 */
using System.Collections.Generic;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface ISubscriptionListService : IPagedService<PublishReportTask>
    {
        DataPage<PublishReportTask> GetDataPagePersonal(int page, int pageSize, IList<KeyValuePair<string, bool>> sorting, QueryFilter[] filters);
        DataPage<PublishReportTask> GetDataPageCorporate(int page, int pageSize, IList<KeyValuePair<string, bool>> sorting, QueryFilter[] filters);
    }
}
