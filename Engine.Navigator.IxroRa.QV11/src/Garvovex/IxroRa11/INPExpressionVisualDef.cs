/*
 * Visual settings of an expression: a label plus the LabelAdjust, TextAdjust and NumAdjust
 * alignments.
 */
namespace Garvovex.IxroRa11
{
    internal interface INPExpressionVisualDef
    {
        string Label { get; }

        IxroRaHorizontalAlignment LabelAdjust { get; }

        IxroRaHorizontalAlignment TextAdjust { get; }

        IxroRaHorizontalAlignment NumAdjust { get; }
    }
}
