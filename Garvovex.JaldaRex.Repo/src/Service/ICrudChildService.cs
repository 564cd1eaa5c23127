/*
 * Pages through and edits the children linked to a parent id. GetDataPage takes a page number and
 * size, while GetDataList takes an offset and limit and returns ids. Sorting is a list of string
 * and bool pairs. The association methods each return the parent as TP.
 */
using Garvovex.JaldaRex.Repo.Model;
using System;
using System.Collections.Generic;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface ICrudChildService<out TP, TC>
    {
        DataPage<TC> GetDataPage(Guid parentId, int page = 0, int pageSize = 50, IList<KeyValuePair<string, bool>> sorting = null, QueryFilter[] filters = null);

        DataPage<Guid> GetDataList(Guid parentId, int offset = 0, int limit = 50, IList<KeyValuePair<string, bool>> sorting = null, QueryFilter[] filters = null);

        TP UpdateChildren(Guid parentId, Guid[] childIds);

        TP CreateChildAssociation(Guid parentId, Guid childId);

        TP RemoveChildAssociation(Guid parentId, Guid childId);
    }
}
