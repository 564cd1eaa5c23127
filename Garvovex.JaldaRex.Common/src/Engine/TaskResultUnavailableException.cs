/*
 * Engine task exception signalling that no task result is available.
 */
namespace Garvovex.JaldaRex.Common.Engine
{
    public class TaskResultUnavailableException : EngineTaskException { }
}
