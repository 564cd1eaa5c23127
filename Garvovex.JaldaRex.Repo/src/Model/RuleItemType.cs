/*
 * String constants that name the two rule item kinds, Chart and Expression.
 */
namespace Garvovex.JaldaRex.Repo.Model
{
    public static class RuleItemType
    {
        public const string Chart = "Chart";
        public const string Expression = "Expression";
    }
}
