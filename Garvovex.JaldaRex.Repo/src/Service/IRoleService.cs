/*
 * Paged CRUD and id-subset queries over roles, plus cloning a role with a rename flag.
 */
using System;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface IRoleService : ICrudPagedService<Role>, ISubsetService<Role>
    {
        Role CreateRoleClone(Guid roleId, bool rename);
    }
}
