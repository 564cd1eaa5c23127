/*
 * Engine-side consumer that is started with the engine's id, stopped, and fed allocation maps,
 * returning a bool for each map.
 */
using System;
using Garvovex.JaldaRex.Common.Messages;

namespace Garvovex.JaldaRex.Engine.Consumer
{
    public interface IEngineConsumer
    {
        bool OnAllocationMapReceived(EngineAllocationMapMessage message);
        void Start(Guid engineId);
        void Stop();
    }
}
