/*
 * Empty base type that command contexts such as RestoreCommandContext derive from.
 */
namespace Garvovex.JaldaRex.Manager.Commands
{
    public class CommandContext
    {

    }
}
