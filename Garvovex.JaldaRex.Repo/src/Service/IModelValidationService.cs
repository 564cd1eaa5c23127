/*
 * Generic validator whose contravariant T lets a validator written for a base type be used for
 * derived models.
 */
namespace Garvovex.JaldaRex.Repo.Service
{
    public interface IModelValidationService<in T>
    {
        void Validate(T model);
    }
}
