/*
 * Holds a hub's id, name, description, address and DateTime timestamps, unlike the Instant
 * timestamps used by the API models.
 */
using System;

namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class Hub
    {
        public Guid Id { get; set; }
        public DateTime Created { get; set; }
        public DateTime LastUpdate { get; set; }

        public string Name { get; set; }
        public string Description { get; set; }
        public string Address { get; set; }
    }
}
