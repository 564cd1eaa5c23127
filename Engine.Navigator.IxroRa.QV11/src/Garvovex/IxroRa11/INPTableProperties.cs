/*
 * Exposes a display order as an integer array. Unlike the Apply-based properties interfaces, it
 * inherits nothing.
 */
#pragma warning disable 1591

namespace Garvovex.IxroRa11
{
    internal interface INPTableProperties
    {
        int[] DisplayOrder { get; }
    }
}
