/*
 * Joins paged CRUD and subset access for Recipient entities, adding no members.
 */
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface IRecipientService : ICrudPagedService<Recipient>, ISubsetService<Recipient>
    {
    }
}
