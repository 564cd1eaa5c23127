/*
 * Record pairing a Guid identifier with an optional last cache update time.
 */
using System;

namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class DataConnectionForNpClient
    {
        public virtual Guid Id { get; set; }

        public virtual DateTime? LastCacheUpdate { get; set; }

    }
}
