using Garvovex.Printing.Trees.Content;
using Garvovex.Reporting.Reports.Tree.Content;

namespace Engine.Reporting.Legacy.DataAdapters
{
    /// <summary>
    /// A dataset cursor bound to its data object type and step node type.
    /// </summary>
    internal interface ISpecializedDataDatasetCursor<TDataObj, TContentStepNode> : ISpecializedDataDatasetCursor, ISpecializedDataCursor<TDataObj, TContentStepNode>
        where TDataObj : DataObj where TContentStepNode : ContentNode, IContentStepNode
    {
        new TContentStepNode[] GetCursorNodes();
    }
}
