/*
 * Lists the four states the engine's state machine moves between.
 */
namespace Garvovex.JaldaRex.Engine
{
    internal enum EngineFsmState
    {
        Inactive,
        Starting,
        Disconnected,
        Online
    }
}
