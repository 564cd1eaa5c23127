/*
 * Kinds of custom property; ValueList is the kind that CustomPropertyValueListSettings reports.
 */
namespace Garvovex.Reporting.Engine.Messages.UnifiedCache
{
    public enum PropertyKind
    {
        Default,
        ValueList,
        SuggestionList,
        CustomEditor
    }
}
