/*
 * Reversible step: Do applies it to a shared context, and Undo reverses it.
 */
namespace Garvovex.JaldaRex.Manager.Commands
{
    public interface ICommand<in T>
    {
        bool Do(T context);
        bool Undo(T context);
    }
}
