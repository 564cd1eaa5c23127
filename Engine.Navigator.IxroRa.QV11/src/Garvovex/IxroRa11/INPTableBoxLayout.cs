/*
 * Holds a read-only array of column layouts for a table box.
 */
#pragma warning disable 1591

namespace Garvovex.IxroRa11
{
    internal interface INPTableBoxLayout
    {
        IReadOnlyArrayOf<INPLTableColLayout> ColLayouts { get;  }
    }
}
