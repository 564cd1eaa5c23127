/*
 * Short-backed chart display modes numbered from 0 in declaration order, so GRAPH_MODE_BAR is 0
 * and GRAPH_MODE_MEKKO 12.
 */
using System.Xml.Serialization;

namespace Engine.Navigator.IxroRa.QV11.Cache.Definitions
{
	/// <summary>
	/// Internal, so only this assembly can use these modes.
	/// </summary>
	internal enum IGraphLayoutGraphMode : short
	{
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
		GRAPH_MODE_MEKKO
	}
}
