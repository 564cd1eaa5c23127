using System;
using System.Collections.Generic;

namespace Garvovex.JaldaRex.Repo.Security
{
    /// <summary>
    /// Reads raw ACL values. The resolvers turn these values into typed permissions.
    /// </summary>
    public interface IAclLoader
    {
        /// <summary>
        /// Get the value for a specific user, resource and action (if any). Undefined values will be null.
        /// </summary>
        String GetSingleActionValueByUser(Guid userId, Guid? resourceId, String action);

        /// <summary>
        /// Get the values for a specific user, resource and action (if any) using groups instead of users. Undefined values will be null.
        /// </summary>
        IList<String> GetGroupsActionValuesByUser(Guid userId, Guid? resourceId, String action);
    }
}
