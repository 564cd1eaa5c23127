/*
 * The four value types a custom property can hold.
 */
namespace Garvovex.Reporting.Engine.Messages.UnifiedCache
{
    public enum PropertyType
    {
        Bool,
        Double,
        Int,
        String
    }
}
