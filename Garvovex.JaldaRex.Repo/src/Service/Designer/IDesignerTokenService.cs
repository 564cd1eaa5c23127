/*
 * Issues a Guid token for a report, and GetUserId maps a cache key to a user id that may be null.
 */
using System;

namespace Garvovex.JaldaRex.Repo.Service.Designer
{
    public interface IDesignerTokenService
    {
        Guid NewToken(Guid reportId);
        Guid? GetUserId(Guid cacheKey);
    }
}
