/*
 * Marks an entity that carries a settable Deleted flag for soft deletion.
 */
namespace Garvovex.JaldaRex.Repo.Model
{
    public interface ISoftDeletable
    {
        bool Deleted { get; set; }
    }
}
