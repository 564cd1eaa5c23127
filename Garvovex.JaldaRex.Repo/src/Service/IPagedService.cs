/*
 * Offers two paging styles over T: GetDataPage takes a page number and page size, and GetDataList
 * takes an offset and limit. Both default to 0 and 50 and accept sorting pairs and QueryFilter
 * parameters.
 */
using System.Collections.Generic;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface IPagedService<T>
    {
        DataPage<T> GetDataPage(int page = 0, int pageSize = 50, IList<KeyValuePair<string, bool>> sorting = null, params QueryFilter[] filters);
        DataPage<T> GetDataList(int offset = 0, int limit = 50, IList<KeyValuePair<string, bool>> sorting = null, params QueryFilter[] filters);
    }
}
