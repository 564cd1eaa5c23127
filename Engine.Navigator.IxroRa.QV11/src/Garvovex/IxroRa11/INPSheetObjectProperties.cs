/*
 * Adds a frame to graphical object properties. Graph and table box properties build on it.
 */
#pragma warning disable 1591

namespace Garvovex.IxroRa11
{
    internal interface INPSheetObjectProperties : INPGraphicalObjectProperties
    {
        IFrame Frame { get; }
    }
}
