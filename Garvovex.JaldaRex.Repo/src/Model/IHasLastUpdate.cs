/*
 * Marks an entity that carries a settable last-update timestamp.
 */
using System;

namespace Garvovex.JaldaRex.Repo.Model
{
    public interface IHasLastUpdate
    {
        DateTime LastUpdate { get; set; }
    }
}
