/*
 * Filter operations numbered 0 to 7 implicitly, from Equals to IsNull, with Custom set explicitly
 * to 100.
 */
namespace Garvovex.JaldaRex.Repo.Model
{
    public enum QueryFilterOperation
    {
        Equals,
        GreaterThan,
        LessThan,
        GreaterThanEquals,
        LessThanEquals,
        Like,
        HasChildren,
        IsNull,

        Custom = 100 //carefull, gap in indexes
    }
}
