/*
 * Names the two portals a SAML setup can target, WebConsole at 0.
 */
namespace Garvovex.JaldaRex.Repo.Model{
    public enum SamlPortal
    {
        WebConsole,
        NewsStand
    }
}
