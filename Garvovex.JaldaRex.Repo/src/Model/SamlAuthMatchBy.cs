/*
 * Choice of domain name or email for SAML matching, DomainName at 0.
 */
namespace Garvovex.JaldaRex.Repo.Model
{
    public enum SamlAuthMatchBy
    {
        DomainName,
        Email
    }
}
