/*
 * Declares how a cursor adapter follows a parent dataset cursor. It is attached to a parent
 * cursor, bound to that parent's current step, and exposes its current node and the nodes of its
 * level. The generic constraints keep parent steps to content nodes that are dataset steps.
 */
using System.Collections.Generic;
using Garvovex.Printing.Trees.Content;
using Garvovex.Reporting.Reports.Tree.Content;

namespace Engine.Reporting.Legacy.DataAdapters
{
    /// <summary>
    /// A specialized adapter that moves over its content nodes following the steps of parent
    /// dataset cursors.
    /// </summary>
    internal interface ISpecializedDataCursor : ISpecializedDataEntity
    {
        IContentNode CurrentNode { get; }
        /// <summary>
        /// SpecializedDataCursor builds a new array from the current step's nodes on every read.
        /// </summary>
        IContentNode[] LevelNodes { get; }
        IEnumerable<IContentNode> GetAllLevelNodes();

        void BindToStep<TDataObj1, TContentStepNode>(ISpecializedDataDatasetCursor<TDataObj1, TContentStepNode> parentCursor, TContentStepNode parentCurrentStep)
            where TDataObj1 : DataObj where TContentStepNode : ContentNode, IContentStepNode;

        bool TrySetParentCursor<TDataObj1, TContentStepNode>(ISpecializedDataDatasetCursor<TDataObj1, TContentStepNode> parentCursor)
            where TDataObj1 : DataObj where TContentStepNode : ContentNode, IContentStepNode;
    }
}
