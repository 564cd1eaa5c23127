/*
 * Id-set queries: GetIds returns the listed entities as one page with no paging arguments, while
 * NotIds pages through entities outside the list.
 */
using System;
using System.Collections.Generic;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface ISubsetService<T>
    {
        DataPage<T> GetIds(Guid[] ids);
        DataPage<T> NotIds(Guid[] ids, int page = 0, int pageSize = 50, IList<KeyValuePair<string, bool>> sorting = null, params QueryFilter[] filters);
    }
}
