/*
 * Plan node with settable progress and a progress tolerance, both floats.
 */
namespace Garvovex.JaldaRex.Common.Scheduler
{
    public interface IProgressPlanNode
    {
        float NodeProgress { get; set; }
        float ProgressTolerance { get; set; }
    }
}
