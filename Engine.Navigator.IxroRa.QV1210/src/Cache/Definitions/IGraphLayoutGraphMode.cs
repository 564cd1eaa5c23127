namespace Engine.Navigator.IxroRa.QV1210.Cache.Definitions
{
    /// <summary>
    /// Specifies the mode of a graphical object that is rendered as a chart, giving the directions and usages of the chart dimensions.
    /// </summary>
    internal enum IGraphLayoutGraphMode : short
    {
        /// <summary>
        /// Members take implicit short values from 0 (bar) to 12 (mekko) in order, so a new mode
        /// must be appended at the end, never inserted.
        /// </summary>
        GRAPH_MODE_BAR,
        GRAPH_MODE_PIE,
        GRAPH_MODE_PIVOTTABLE,
        GRAPH_MODE_SCATTER,
        GRAPH_MODE_LINE,
        GRAPH_MODE_STRAIGHTTABLE,
        GRAPH_MODE_COMBO,
        GRAPH_MODE_RADAR,
        GRAPH_MODE_GAUGE,
        GRAPH_MODE_GRID,
        GRAPH_MODE_BLOCK,
        GRAPH_MODE_FUNNEL,
        GRAPH_MODE_MEKKO,
    }
}
