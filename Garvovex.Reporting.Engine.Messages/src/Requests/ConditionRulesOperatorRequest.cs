/*
 * Comparison operators for condition rules, each with a fixed value from 0 to 5.
 */
namespace Garvovex.Reporting.Engine.Messages.Requests
{
    public enum ConditionRulesOperatorRequest
    {
        Equal = 0,
        NotEqual = 1,

        LessThan = 2,
        GreaterThan = 3,

        LessOrEqual = 4,
        GreaterOrEqual = 5
    }
}
