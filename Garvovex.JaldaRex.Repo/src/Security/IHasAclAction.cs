/*
 * Exposes the ACL action string an implementer is tied to.
 */
namespace Garvovex.JaldaRex.Repo.Security
{

    public interface IHasAclAction
    {
        string Action { get; }
    }
}
