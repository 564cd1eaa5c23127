/*
 * Root of the graphical, sheet, graph and table box properties interfaces, which all inherit
 * Apply.
 */
#pragma warning disable 1591

namespace Garvovex.IxroRa11
{
    internal interface INPObjectProperties
    {
        void Apply();
    }
}
