using Garvovex.Printing.Trees.Content;
using Garvovex.Reporting.Reports.Tree.Content;

namespace Engine.Reporting.Legacy.DataAdapters
{
    /// <summary>
    /// A specialized data adapter over a set of content nodes, reached through its data object.
    /// </summary>
    internal interface ISpecializedDataEntity
    {
        IDataParent Parent { get; }
        IDataChild InterfaceAggregator { get; }
        IContentNode[] AllNodes { get; }

        bool CanBeChildOfDatasetCursor<TDataObj1, TContentStepNode>(ISpecializedDataDatasetCursor<TDataObj1, TContentStepNode> parentCursor)
            where TDataObj1 : DataObj where TContentStepNode : ContentNode, IContentStepNode;
    }
}
