/*
 * Writes and removes ACL entries that link a principal, an action string and a value, with or
 * without a resource id. Create and CreateOrUpdate both return a Guid. The DeleteAll methods clear
 * entries by principal, by resource, or by the two together.
 */
using System;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface IAclService
    {
        Guid Create(Guid principalId, Guid resourceId, String action, String value);
        Guid CreateOrUpdate(Guid principalId, Guid resourceId, String action, String value);

        Guid Create(Guid principalId, String action, String value);
        Guid CreateOrUpdate(Guid principalId, String action, String value);

        void Delete(Guid principalId, Guid resourceId, String action);
        void Delete(Guid principalId, String action);

        void DeleteAllByPrincipal(Guid principalId);
        void DeleteAllByResource(Guid resourceId);
        void DeleteAllByPrincipalAndResource(Guid principalId, Guid resourceId);
    }
}
