/*
 * Two options, Default and Parent, for where a property value is kept.
 */
namespace Garvovex.Reporting.Engine.Messages.UnifiedCache
{
    public enum PropertyValueStore
    {
        Default,
        Parent
    }
}
