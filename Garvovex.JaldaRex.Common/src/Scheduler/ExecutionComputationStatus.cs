/*
 * Execution states of a scheduled computation, serialized by Newtonsoft.Json as member names
 * rather than integers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Garvovex.JaldaRex.Common.Scheduler
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ExecutionComputationStatus
    {
        Idle,
        Running,
        Completed,
        Aborting,
        Aborted,
        Failed,
    }
}
