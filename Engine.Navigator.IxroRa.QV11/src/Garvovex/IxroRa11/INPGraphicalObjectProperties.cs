/*
 * Adds a show condition to the base object properties and inherits their Apply.
 */
#pragma warning disable 1591

namespace Garvovex.IxroRa11
{
    internal interface INPGraphicalObjectProperties : INPObjectProperties
    {
        ICondDef Show { get; }


    }
}
