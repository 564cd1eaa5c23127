/*
 * Joins paged CRUD and subset access for Filter entities, adding no members.
 */
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface IFilterService : ICrudPagedService<Filter>, ISubsetService<Filter>
    {
    }
}
