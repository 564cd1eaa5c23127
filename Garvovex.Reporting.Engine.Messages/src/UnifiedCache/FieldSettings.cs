/*
 * Adds a ValueType to the base settings of a field.
 */
namespace Garvovex.Reporting.Engine.Messages.UnifiedCache
{
    public sealed class FieldSettings : BaseSettings
    {
        public ValueType ValueType { get; set; }
    }
}
