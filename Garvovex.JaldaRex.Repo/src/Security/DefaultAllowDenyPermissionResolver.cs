/*
 * Resolves a yes/no permission for a user on an optional resource. The user's own Allow or Deny
 * wins outright, and Default gives the configured default. Inherit or a missing entry falls back
 * to the user's groups. Among groups, Deny beats Default, which beats Allow.
 */
using System;
using System.Security;
using FluentNHibernate.Conventions;

namespace Garvovex.JaldaRex.Repo.Security
{
    public class DefaultAllowDenyPermissionResolver : IPermissionResolver<bool>
    {
        private readonly string _action;
        private readonly bool _defaultValue;

        public DefaultAllowDenyPermissionResolver(string action, bool defaultValue)
        {
            _defaultValue = defaultValue;
            _action = action;
        }

        public bool ResolvePermission(IAclLoader aclLoader, Guid userId, Guid? resourceId)
        {
            string userActionValue = aclLoader.GetSingleActionValueByUser(userId, resourceId, _action);

            if (userActionValue == BasicAllowDenyPermissionAssertion.Allow)
            {
                return true;
            }

            if (userActionValue == BasicAllowDenyPermissionAssertion.Deny)
            {
                return false;
            }

            // A null value means the user has no entry of their own.
            if (userActionValue == BasicAllowDenyPermissionAssertion.Inherit || userActionValue == null)
            {
                var groupsActionValues = aclLoader.GetGroupsActionValuesByUser(userId, resourceId, _action);

                // If no group has a value either, the result is the default.
                if (groupsActionValues == null || groupsActionValues.IsEmpty())
                {
                    return _defaultValue;
                }
                // A single denying group wins: group values {A, X} give false.
                if (groupsActionValues.Contains(BasicAllowDenyPermissionAssertion.Deny))
                {
                    return false;
                }
                // Values {A, D} yield the default rather than true.
                if (groupsActionValues.Contains(BasicAllowDenyPermissionAssertion.Default))
                {
                    return _defaultValue;
                }
                if (groupsActionValues.Contains(BasicAllowDenyPermissionAssertion.Allow))
                {
                    return true;
                }
                // This is reached only when no group value is X, D or A, for example when all are
                // I.
                throw new SecurityException("Some groups has Inherit ACL value, which makes no sense");
            }

            if (userActionValue == BasicAllowDenyPermissionAssertion.Default)
            {
                return _defaultValue;
            }

            // Any user value other than A, X, I, D or null ends here.
            throw new SecurityException("Unexpected ACL value");
        }
    }
}
