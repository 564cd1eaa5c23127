/*
 * Two-way option, HasNoValues at 0 and HasValues at 1, for chart rule items.
 */
namespace Garvovex.JaldaRex.Repo.Model
{
    public enum ChartRuleItemHasValuesOptions
    {
        HasNoValues,
        HasValues
    }
}
