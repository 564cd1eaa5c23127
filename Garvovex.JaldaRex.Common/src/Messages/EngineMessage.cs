/*
 * Abstract base that gives engine messages the engine's identifier.
 */
using System;

namespace Garvovex.JaldaRex.Common.Messages
{
    public abstract class EngineMessage
    {
        public Guid EngineId { get; set; }
    }
}
