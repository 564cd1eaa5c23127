/*
 * Tells an on-demand request for a report apart from one for a task.
 */
namespace Garvovex.JaldaRex.WebEngine.Model.API
{
    public enum OnDemandRequestType
    {
        Report,
        Task
    }
}
