/*
 * Resolves a numeric quota for a user on an optional resource. A number set on the user is used as
 * is, and Default gives the configured quota. Inherit or a missing user entry takes the largest
 * value among the user's groups. Non-numeric values are reported as a SecurityException.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Security;
using FluentNHibernate.Conventions;

namespace Garvovex.JaldaRex.Repo.Security
{
    public class DefaultMaxQuotaPermissionResolver : IPermissionResolver<int>
    {
        private readonly string _action;
        private readonly int _defaultQuota;

        public DefaultMaxQuotaPermissionResolver(string action, int defaultQuota)
        {
            _action = action;
            _defaultQuota = defaultQuota;
        }

        public int ResolvePermission(IAclLoader aclLoader, Guid userId, Guid? resourceId)
        {
            string userActionValue = aclLoader.GetSingleActionValueByUser(userId, resourceId, _action);

            int quota;
            // Null means the user has no own entry, so the groups decide.
            if (userActionValue == null || userActionValue == BasicMaxQuotaPermissionAssertion.Inherit)
            {
                var inheritedActionValues = aclLoader.GetGroupsActionValuesByUser(userId, resourceId, _action);
                if (inheritedActionValues == null || inheritedActionValues.IsEmpty())
                {
                    // If no group has a value, the default quota applies.
                    return _defaultQuota;
                }
                try
                {
                    // The most generous group wins: {"5", "20"} gives 20. A group value of "D" or
                    // "I" fails to parse here.
                    quota = inheritedActionValues.Select(x => int.Parse(x, CultureInfo.InvariantCulture)).Max();
                }
                catch (FormatException e)
                {
                    throw new SecurityException(string.Format("Quota in assertion [user={0}, resource={1}, action={2}] has an invalid value in a group", userId, resourceId, _action), e);
                }
            }
            else
            {
                // "D" on the user returns the default without parsing.
                if (userActionValue == BasicMaxQuotaPermissionAssertion.Default)
                {
                    return _defaultQuota;
                }

                try
                {
                    // Any other user value must be an integer: "50" gives 50.
                    quota = int.Parse(userActionValue, CultureInfo.InvariantCulture);
                }
                catch (FormatException e)
                {
                    throw new SecurityException(string.Format("Quota in assertion [user={0}, resource={1}, action={2}] has an invalid value for user", userId, resourceId, _action), e);
                }
            }
            return quota;
        }
    }
}
