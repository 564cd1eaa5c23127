/*
 * Read-only definition of one chart dimension: the PseudoDef field definition, a title, label
 * visibility, three alignments, show and enable conditions, and a comment.
 */
namespace Garvovex.IxroRa11
{
    internal interface INPChartDimensionDataDef
    {
        INPFieldDefEx PseudoDef { get;  }

        string Title { get; }

        bool ShowLabel { get; }

        IxroRaHorizontalAlignment LabelAdjust { get; }

        IxroRaHorizontalAlignment TextAdjust { get; }

        IxroRaHorizontalAlignment NumAdjust { get; }

        INPCondExDef Show { get; }

        INPCondExDef EnableCondition { get; }

        string Comment { get; }
    }
}
