/*
 * Choice of domain name or email for JWT matching, DomainName at 0.
 */
using System;

namespace Garvovex.JaldaRex.Repo.Model
{
    [Flags]
    public enum JwtMatchBy
    {
        DomainName,
        Email
    }
}
