using System;

namespace Garvovex.JaldaRex.Common.Task
{
    /// <summary>
    /// Names where an engine task may run.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class AllowedExecutionLocationsAttribute : Attribute
    {
        public AllowedExecutionLocationsAttribute(params TaskLocation[] locations)
        {
            Locations = locations;
        }

        public TaskLocation[] Locations { get; }
    }
}
