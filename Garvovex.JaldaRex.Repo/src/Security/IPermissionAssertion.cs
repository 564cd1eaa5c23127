/*
 * Covariant factory that supplies the resolver computing a permission value of type T.
 */
namespace Garvovex.JaldaRex.Repo.Security
{
    public interface IPermissionAssertion<out T>
    {
        IPermissionResolver<T> CreateResolver();
    }
}
