/*
 * Pages field values and searches them in steps: CreateSearchRequest returns an id, SearchStatus
 * reports progress on it, and SearchResult returns the page.
 */
using Garvovex.JaldaRex.Repo.Model;
using System;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface IDataConnectionFieldValuesService : IPagedService<DataConnectionFieldValue>
    {
        Guid CreateSearchRequest(string query, int pageSize);

        FieldValueSearchRequestStatus SearchStatus(Guid searchId);

        DataPage<DataConnectionFieldValue> SearchResult(Guid searchId);
    }
}
