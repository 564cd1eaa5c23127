/*
 * Base for data entities that hold the content nodes of one type and expose a lazily resolved data
 * object. The constructor snapshots the nodes into an array, which FilterNodesByContent can later
 * swap for a narrowed copy. Parent, Doc and the data object all come from the aggregator given at
 * construction. The explicit interface members forward to the protected or public ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JaldaRex.Reporting;
using JaldaRex.Reporting.Interfaces;
using Garvovex.Printing.Trees;
using Garvovex.Printing.Trees.Content;
using Garvovex.Reporting.Engine.Messages;
using Garvovex.Reporting.Reports.Tree.Content;
using Garvovex.Reporting.Reports.Tree.Template;

namespace Engine.Reporting.Legacy.DataAdapters
{
    internal abstract class SpecializedDataEntity<TDataObj, TDataService, TContentNode>
        : ISpecializedDataEntity<TDataObj, TContentNode>, ISpecializedDataEntity<TContentNode>, ISpecializedDataEntity,
          IDataParent, ISpecializedDataService<TDataObj, TDataService, TContentNode>
        where TDataObj : DataObj where TDataService : class where TContentNode : ContentNode, IContentNode
    {
        private readonly IDataChild _interfaceAggregator;
        private TContentNode[] _allNodes;
        private TDataObj _dataObj;

        protected SpecializedDataEntity(IDataChild interfaceAggregator, IEnumerable<TContentNode> contentNodes)
        {
            _interfaceAggregator = interfaceAggregator;
            // ToArray fixes the node set, so later changes to the source sequence do not reach it;
            // a null contentNodes throws here.
            _allNodes = contentNodes.ToArray();
        }

        protected IDataParent Parent => _interfaceAggregator.Parent;
        IDataParent ISpecializedDataEntity.Parent => Parent;

        protected IDataChild InterfaceAggregator => _interfaceAggregator;
        IContentNode[] ISpecializedDataEntity.AllNodes => AllNodes;

        public bool CanBeChildOfDatasetCursor<TDataObj1, TContentStepNode>(
            ISpecializedDataDatasetCursor<TDataObj1, TContentStepNode> parentCursor)
            where TDataObj1 : DataObj where TContentStepNode : ContentNode, IContentStepNode
        {
            if (parentCursor == null)
            {
                throw new ArgumentNullException(nameof(parentCursor));
            }

            // True when at least one node reached from a node's Parent through Y and N is also
            // among the cursor's nodes; an empty node set gives false.
            return AllNodes
                .SelectMany(n => n.Parent.Y(p => p.Parent.N()))
                .Intersect(parentCursor.GetCursorNodes())
                .Any();
        }
        IDataChild ISpecializedDataEntity.InterfaceAggregator => InterfaceAggregator;

        public TContentNode[] AllNodes => _allNodes;

        protected virtual void FilterNodesByContent(Predicate<TContentNode> predicate)
        {
            // The array is replaced rather than modified, so an AllNodes array read earlier still
            // holds the old nodes.
            _allNodes = AllNodes.Where(n => predicate(n)).ToArray();
        }
        void ISpecializedDataEntity<TContentNode>.FilterNodesByContent(Predicate<TContentNode> predicate)
        {
            FilterNodesByContent(predicate);
        }

        [Implements(typeof(IDataObj))]
        [Implements(typeof(IDataEntity))]
        public TDataObj DataObj => _dataObj ?? (_dataObj = (TDataObj)_interfaceAggregator.UnknownCast<IDataObj>());

        DataDoc IDataParent.Doc => _interfaceAggregator.Parent.Doc;
    }
}
