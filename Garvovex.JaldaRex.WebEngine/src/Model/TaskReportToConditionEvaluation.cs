/*
 * Pairs a condition with the boolean result a task report expects from it; all members are
 * virtual.
 */
using System;

namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class TaskReportToConditionEvaluation
    {
        public virtual Guid Id { get; set; }
        public virtual BareCondition Condition { get; set; }
        public virtual Boolean ExpectedResult { get; set; }
    }
}
