/*
 * Paged CRUD for IxroRaEntity items. It adds two page queries, one for reports and one for
 * conditions.
 */
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface IDataConnectionQvEntityService :
        ICrudPagedService<IxroRaEntity>,
        IPagedService<IxroRaEntity>,
        ICrudService<IxroRaEntity>
    {
        /// <summary>
        /// Both extra queries share the same defaults: page 0, pageSize 50, and null sorting and
        /// filters.
        /// </summary>
        DataPage<IxroRaEntity> GetDataPageForReports(
            int page = 0,
            int pageSize = 50,
            System.Collections.Generic.IList<System.Collections.Generic.KeyValuePair<string, bool>> sorting = null,
            QueryFilter[] filters = null);

        DataPage<IxroRaEntity> GetDataPageForConditions(
            int page = 0,
            int pageSize = 50,
            System.Collections.Generic.IList<System.Collections.Generic.KeyValuePair<string, bool>> sorting = null,
            QueryFilter[] filters = null);
    }
}
