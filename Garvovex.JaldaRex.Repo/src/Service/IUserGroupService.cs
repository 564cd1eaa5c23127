/*
 * Joins paged CRUD and subset access for UserGroup entities, adding no members.
 */
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface IUserGroupService : ICrudPagedService<UserGroup>, ISubsetService<UserGroup>
    {
    }
}
