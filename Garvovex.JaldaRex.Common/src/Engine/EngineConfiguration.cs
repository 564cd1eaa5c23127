/*
 * Holds an engine's identifier and heartbeat period under a nested Engine section, with virtual
 * members that subclasses can override.
 */
using System;

namespace Garvovex.JaldaRex.Common.Engine
{
    public class EngineConfiguration
    {
        public virtual EngineConfig Engine { get; set; }

        public class EngineConfig
        {
            public virtual Guid EngineId { get; set; }

            public virtual int HearthBeatPeriod { get; set; }
        }
    }
}
