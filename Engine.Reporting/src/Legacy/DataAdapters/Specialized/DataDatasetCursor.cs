/*
 * Closes the generic dataset cursor base over content dataset step nodes, passing the aggregator
 * and node sequence straight to the base constructor.
 */
namespace Engine.Reporting.Legacy.DataAdapters.Specialized
{
	using System.Collections.Generic;
	using ContentDatasetStepNode = Garvovex.Reporting.Reports.Tree.Content.DatasetStepNode;

	internal class DataDatasetCursor<TDataObj>
		: BaseDataDatasetCursor<TDataObj, ContentDatasetStepNode>
		where TDataObj : DataObj
	{
		public DataDatasetCursor(IDataChild interfaceAggregator, IEnumerable<ContentDatasetStepNode> nodes)
			: base(interfaceAggregator, nodes)
		{
		}
	}
}
