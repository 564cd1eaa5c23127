/*
 * Engine status message whose Queue attribute fixes its queue and exchange names.
 */
using EasyNetQ;
using Garvovex.JaldaRex.Common.Engine;

namespace Garvovex.JaldaRex.Common.Messages
{
    [Queue("EngineStatus_Queue", ExchangeName = "EngineStatus_Exchange")]
    public class EngineStatusOutputMessage : EngineOutputMessage
    {
        public EngineStatus Status { get; set; }
    }
}
