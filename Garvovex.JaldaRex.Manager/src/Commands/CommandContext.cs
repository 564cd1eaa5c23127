/*
 * Empty base type for the state shared along a command chain.
 */
namespace Garvovex.JaldaRex.Manager.Commands
{
    public class CommandContext
    {
    }
}
