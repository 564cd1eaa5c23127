/*
 * Declares the app permissions as shared static assertions. The five allow/deny actions pass false
 * as their default, so they are denied when resolution falls back to the default. Owned apps have
 * a quota that defaults to 100.
 */
using System;

namespace Garvovex.JaldaRex.Repo.Security
{
    /// <summary>
    /// Class that holds the app permissions
    /// </summary>
    public class AppPermission
    {
        public static readonly BasicAllowDenyPermissionAssertion Create = new BasicAllowDenyPermissionAssertion("CREATE_APP", false);

        public static readonly BasicAllowDenyPermissionAssertion Read = new BasicAllowDenyPermissionAssertion("READ_APP", false);

        public static readonly BasicAllowDenyPermissionAssertion Update = new BasicAllowDenyPermissionAssertion("UPDATE_APP", false);

        public static readonly BasicAllowDenyPermissionAssertion Version = new BasicAllowDenyPermissionAssertion("VERSION_APP", false);

        public static readonly BasicAllowDenyPermissionAssertion Delete = new BasicAllowDenyPermissionAssertion("DELETE_APP", false);

        /// <summary>
        /// A resolver returns 100 when the user's value is Default, or when neither the user nor
        /// any group has a value.
        /// </summary>
        public static readonly BasicMaxQuotaPermissionAssertion OwnedAppQuota = new BasicMaxQuotaPermissionAssertion("OWNED_APP", 100);
    }
}
