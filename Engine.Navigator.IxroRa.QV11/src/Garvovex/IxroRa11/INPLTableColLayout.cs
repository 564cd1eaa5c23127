/*
 * Layout of one table column: its label, the field it shows, and separate text, number and label
 * alignments.
 */
#pragma warning disable 1591

namespace Garvovex.IxroRa11
{
    internal interface INPLTableColLayout
    {
        string Label { get; }

        INPFieldDefEx Field { get; }

        IxroRaHorizontalAlignment TextAdjust { get; }

        IxroRaHorizontalAlignment NumAdjust { get; }

        IxroRaHorizontalAlignment LabelAdjust { get; }
    }
}
