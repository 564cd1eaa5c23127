/*
 * Obsolete login kinds, Form at 0; the attribute names the enums that replace them.
 */
using System;

namespace Garvovex.JaldaRex.Repo.Security
{
    [Obsolete("Use Garvovex.JaldaRex.Repo.Security.PasswordLoginType or ProviderLoginType"), Flags]
    public enum LoginType
    {
        Form,
        Windows,
        OpenId
    }
}
