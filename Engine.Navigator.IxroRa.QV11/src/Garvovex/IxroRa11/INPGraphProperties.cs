/*
 * Chart properties that add dimensions, table settings and expressions to sheet object properties.
 * The expressions are nested as an array of arrays.
 */
namespace Garvovex.IxroRa11
{
    internal interface INPGraphProperties : INPSheetObjectProperties
    {
        IReadOnlyArrayOf<INPChartDimensionDataDef> Dimensions { get; }

        INPTableProperties TableProperties { get;  }

        IReadOnlyArrayOf<IReadOnlyArrayOf<INPMainExpressionData>> Expressions { get; }
    }
}
