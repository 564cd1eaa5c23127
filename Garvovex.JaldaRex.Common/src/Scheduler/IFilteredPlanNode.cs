/*
 * Plan node carrying a settable sequence of filters.
 */
using Garvovex.Printing.Filters;

namespace Garvovex.JaldaRex.Common.Scheduler
{
    public interface IFilteredPlanNode
    {
        FilterSequence Filters { get; set; }
    }
}
