/*
 * Six comparison operators for condition rules, numbered from Equal at 0.
 */
namespace Garvovex.JaldaRex.Repo.Model
{
    public enum ConditionRulesOperator
    {
        Equal,
        NotEqual,
        LessThan,
        GreaterThan,
        LessOrEqual,
        GreaterOrEqual
    }
}
