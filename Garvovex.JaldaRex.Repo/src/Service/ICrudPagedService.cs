/*
 * Joins ICrudService and IPagedService for one entity type T into one contract.
 */
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface ICrudPagedService<T> : ICrudService<T>, IPagedService<T>
    {
    }
}
