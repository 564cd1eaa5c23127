/*
 * Joins paged CRUD and subset access for AppFolder entities, adding no members.
 */
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface IFolderService : ICrudPagedService<AppFolder>, ISubsetService<AppFolder>
    {
    }
}
