/*
 * Holds a value of any type alongside a free-text description.
 */
using JaldaRex.Reporting.CustomProperties;

namespace JaldaRex.Reporting.CustomProperties
{
    public struct ReportingPropertyValue<T>
    {
        public string Description;
        public T Value;
    }
}
