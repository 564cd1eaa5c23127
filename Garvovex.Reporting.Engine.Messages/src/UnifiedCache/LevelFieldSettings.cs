/*
 * Holds a level field's ValueType and an integer Index.
 */
namespace Garvovex.Reporting.Engine.Messages.UnifiedCache
{
    public sealed class LevelFieldSettings : Settings
    {
        public ValueType ValueType { get; set; }

        public int Index { get; set; }
    }
}
