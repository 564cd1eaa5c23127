/*
 * Lists the four triggers that drive the engine's state machine.
 */
namespace Garvovex.JaldaRex.Engine
{
    public enum EngineFsmTrigger
    {
        Initialized,
        Configured,
        NetworkError,
        Disabled
    }

}
