/*
 * Common base for the PowerPoint property classes. It only hands the property value list on to the
 * shared base.
 */
using JaldaRex.Reporting.CustomProperties;
using JaldaRex.Reporting.Interfaces;

namespace JaldaRex.Reporting.ReportingApp.Powerpoint
{
    public class PowerPointBaseProperties : BaseCustomPropertiesAndValues
    {
        protected PowerPointBaseProperties(IPropertyValueList PropertyValues) : base(PropertyValues)
        {
        }
    }
}
