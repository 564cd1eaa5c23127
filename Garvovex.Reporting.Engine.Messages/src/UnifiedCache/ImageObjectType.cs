/*
 * Kinds of object an image can be rendered from, each with a fixed value from 0 to 13 so stored
 * numbers keep their meaning.
 */
namespace Garvovex.Reporting.Engine.Messages.UnifiedCache
{
    public enum ImageObjectType
    {
        Dashboard = 0,
        BarChart = 1,
        PieChart = 2,
        PivotTable = 3,
        ScatterChart = 4,
        LineChart = 5,
        StraightTable = 6,
        ComboChart = 7,
        RadarChart = 8,
        GaugeChart = 9,
        GridChart = 10,
        BlockChart = 11,
        FunnelChart = 12,
        MekkoChart = 13
    }
}
