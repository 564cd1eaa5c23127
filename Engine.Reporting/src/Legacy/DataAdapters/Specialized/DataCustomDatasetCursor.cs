/*
 * Dataset cursor over custom dataset step nodes; all stepping and child binding come from
 * BaseDataDatasetCursor.
 */
using System.Collections.Generic;
using Garvovex.Reporting.Reports.Tree.Content;

namespace Engine.Reporting.Legacy.DataAdapters.Specialized
{
	internal class DataCustomDatasetCursor : BaseDataDatasetCursor<DataObj, CustomDatasetStepNode>
	{
		public DataCustomDatasetCursor(IDataChild interfaceAggregator, IEnumerable<CustomDatasetStepNode> nodes)
			: base(interfaceAggregator, nodes)
		{
		}
	}
}
