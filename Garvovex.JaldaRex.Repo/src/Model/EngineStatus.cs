/*
 * States an engine can be in, from Offline at 0 through OnAction.
 */
namespace Garvovex.JaldaRex.Repo.Model
{
    public enum EngineStatus
    {
        Offline,
        Online,
        Running,
        Error,
        OnAction
    }
}
