/*
 * Places where a task can be located or run.
 */
namespace Garvovex.JaldaRex.Common.Task
{
    public enum TaskLocation
    {
        Scheduler,
        Engine,
        Default,
        Local,
        SchedulerMaster
    }
}
