using JaldaRex.Reporting.Interfaces;

namespace Garvovex.Reporting.Engine.Messages.UnifiedCache
{
    /// <summary>
    /// Names the property whose change is observed.
    /// </summary>
    public class CustomPropertiesChangeSettings
    {
        public string ObservedPropertyId { get; set; }
    }
}
