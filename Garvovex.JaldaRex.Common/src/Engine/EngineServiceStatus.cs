/*
 * Lists the states an engine service can be in; StringEnumConverter makes Newtonsoft.Json write
 * member names instead of integers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Garvovex.JaldaRex.Common.Engine
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EngineServiceStatus
    {
        Starting,
        Disconnected,
        Online,
        Error,
        OnAction,
    }
}
