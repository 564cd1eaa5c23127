/*
 * Turns ACL loader data for a user and an optional resource into a T.
 */
using System;

namespace Garvovex.JaldaRex.Repo.Security
{

    public interface IPermissionResolver<out T>
    {
        T ResolvePermission(IAclLoader loader, Guid userId, Guid? resourceId);
    }
}
