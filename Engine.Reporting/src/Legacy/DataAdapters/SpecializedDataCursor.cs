using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Garvovex.Printing.Trees.Content;
using Garvovex.Reporting.Reports.Tree.Content;

namespace Engine.Reporting.Legacy.DataAdapters {
    internal abstract partial class SpecializedDataCursor<TDataObj, TDataService, TContentNode> :
        SpecializedDataEntity<TDataObj, TDataService, TContentNode>,
        ISpecializedDataCursor<TDataObj, TContentNode> where TDataObj : DataObj
                                                       where TDataService : class
                                                       where TContentNode : ContentNode, IContentNode {
        /// <summary>
        /// Keys are the parent cursors' node sets compared by content, so two parents exposing the
        /// same nodes share one level; each level maps a parent step to this cursor's nodes under
        /// it.
        /// </summary>
        readonly Dictionary<HashSet<IContentStepNode>, Dictionary<IContentStepNode, TContentNode[]>> _levels =
            new Dictionary<HashSet<IContentStepNode>, Dictionary<IContentStepNode, TContentNode[]>>(
                HashSet<IContentStepNode>.CreateSetComparer());
        /// <summary>
        /// The top entry is the innermost parent step this cursor currently follows.
        /// </summary>
        readonly Stack<Tuple<ISpecializedDataDatasetCursor, IContentStepNode>> _bindedSteps =
            new Stack<Tuple<ISpecializedDataDatasetCursor, IContentStepNode>>();
        TContentNode _currentNode = null;

        protected SpecializedDataCursor(IDataChild interfaceAggregator, IEnumerable<TContentNode> nodes) :
            base(interfaceAggregator, nodes) {
        }

        protected override void FilterNodesByContent(Predicate<TContentNode> predicate) {
            base.FilterNodesByContent(predicate);
            // Snapshot the entries so the dictionary can be assigned to while iterating.
            var levels = _levels.ToArray();
            foreach (var level in levels) {
                // Each level is rebuilt from the surviving nodes and regrouped by their nearest
                // ancestor-or-self among the parent cursor's steps, so a level whose nodes were all
                // filtered out stays with an empty map.
                _levels[level.Key] =
                    AllNodes
                        .Intersect(level.Value.Values.SelectMany())
                        .GroupBy(child =>
                            (IContentStepNode)((ContentNode)child).N().Y(p => p.Parent.N()).FirstOrDefault(p =>
                                p is IContentStepNode s && level.Key.Contains(s)))
                        .ToDictionary(g => g.Key, g => g.ToArray());
            }
        }

        public IEnumerable<TContentNode> GetAllLevelNodes() {
            // With no level bound, only root-level nodes count.
            return _levels.Count <= 0 ?
                AllNodes.Where(cn => cn.IsInRootLevel()) :
                AllNodes.Intersect(_levels.Values.SelectMany(level => level.Values.SelectMany()));
        }

        protected IEnumerable<TContentNode> GetCurrentStepNodes() {
            if (_levels.Count <= 0) return GetAllLevelNodes();
            // Levels exist but no parent step is bound yet, so the cursor falls back to root-level
            // nodes.
            if (_bindedSteps.Count <= 0) return AllNodes.Where(cn => cn.IsInRootLevel());
            var currentStep = _bindedSteps.Peek().Item2;
            // With a current step that no level contains, the cursor yields no nodes.
            var stepLevel = _levels.Where(kv => kv.Key.Contains(currentStep))
                .Select(kv => kv.Value)
                .FirstOrDefault();
            return stepLevel != null && stepLevel.TryGetValue(currentStep, out var stepNodes) ?
                    stepNodes :
                    Enumerable.Empty<TContentNode>();
        }

        protected virtual TContentNode GetCurrentNode() {
            // Taking two is enough to tell one match from several without walking the whole
            // sequence.
            var nodes = GetCurrentStepNodes().Take(2).ToArray();
            // Zero or several matching nodes both give null.
            return nodes.Length == 1 ? nodes[0] : null;
        }

        /// <summary>
        /// Cached until Next or a rebinding clears it; a null result is not cached and is
        /// recomputed on each read.
        /// </summary>
        public TContentNode CurrentNode => _currentNode ?? (_currentNode = GetCurrentNode());
        IContentNode ISpecializedDataCursor.CurrentNode => CurrentNode;
        IContentNode[] ISpecializedDataCursor.LevelNodes => LevelNodes;
        IEnumerable<IContentNode> ISpecializedDataCursor.GetAllLevelNodes() => GetAllLevelNodes();

        void ISpecializedDataCursor.BindToStep<TDataObj1, TContentStepNode>(
            ISpecializedDataDatasetCursor<TDataObj1, TContentStepNode> parentCursor,
            TContentStepNode parentCurrentStep) {
            if (parentCursor == null) throw new ArgumentNullException(nameof(parentCursor));
            _currentNode = null;
            // A null step means the parent cursor is leaving its step; the top binding must come
            // from that same parent, and an empty stack makes Peek throw.
            if (parentCurrentStep == null) {
                // The parent name is passed as the message text here.
                if (_bindedSteps.Peek().Item1 != parentCursor) throw new ArgumentException(nameof(parentCursor));
                _bindedSteps.Pop();
                return;
            }
            // A step belongs to at most one level here; when its level is found and the top
            // binding came from the same parent cursor at a sibling step of that level, that
            // binding is replaced instead of stacked, so moving the parent forward keeps the stack
            // depth unchanged.
            var currentStep = _levels.Keys.FirstOrDefault(k => k.Contains(parentCurrentStep));
            if (currentStep != null) {
                if (_bindedSteps.Count > 0) {
                    var currentParentBinding = _bindedSteps.Peek();
                    if (currentParentBinding.Item1 == parentCursor && currentStep.Contains(currentParentBinding.Item2))
                        _bindedSteps.Pop();
                }
            }
            _bindedSteps.Push(Tuple.Create<ISpecializedDataDatasetCursor, IContentStepNode>(parentCursor, parentCurrentStep));
        }

        public virtual void Next() => _currentNode = null;

        /// <summary>
        /// Returns true if this data set cursor can be bind to most definite parent cursor by evaluating if cursor nodes
        /// are child of parent cursor nodes and if so updates their cursor nodes/directly child nodes to current parent cursor.
        /// Checks if parent cursor nodes are direct/indirect parent of the cursor nodes.
        /// If not, more than one cursor nodes are possible and nodes groups are computed and checked if they have 
        /// same root parent and do not repeat ancestors between each other.
        /// </summary>
        bool ISpecializedDataCursor.TrySetParentCursor<TDataObj1, TContentStepNode>(
            ISpecializedDataDatasetCursor<TDataObj1, TContentStepNode> parentCursor) {
            if (parentCursor == null) throw new ArgumentNullException(nameof(parentCursor));
            if (parentCursor == this) throw new ArgumentException(nameof(parentCursor));
            // Get all binded parent nodes by current dataset
            var parentCursorNodes = parentCursor.GetCursorNodes().Cast<IContentStepNode>().ToHashSet();
            // If cursor nodes are bind to same set of parents -> compatible by default
            if (_levels.TryGetValue(parentCursorNodes, out var currentLevel)) {
                // A known level is reused as is; only the veto hook runs against its nodes.
                if (!CanSetParentCursor(parentCursor, currentLevel.Values.SelectMany())) return false;
                TrySetParentCursor(parentCursor);
                return true;
            }
            // Get all parent nodes hashset (direct [index 0] or indirect [other indexes] parent nodes)
            var parentCursorNodesHashSet = parentCursorNodes.Cast<ContentNode>().ToImmutableHashSet();
            // Get all both cursor nodes that have same direct parent or common indirect parent node
            var directGroups = AllNodes
                .GroupBy(node => node.Parent.Y(p => p.Parent.N()).ToArray(),
                    StructuralEqualityComparer<ContentNode[]>.Default)
                .Where(nodeGroup => parentCursorNodesHashSet.Overlaps(nodeGroup.Key))
                .ToArray();
            // Cursors are not bind to anything in common (impossible to connect directly)
            if (directGroups.Length == 0) {
                // Get all cursor nodes that are also nodes of the parent cursor, grouped by their ancestors
                directGroups = AllNodes
                    .Intersect(parentCursorNodes.OfType<TContentNode>())
                    .GroupBy(node => node.Parent.Y(p => p.Parent.N()).ToArray(),
                        StructuralEqualityComparer<ContentNode[]>.Default)
                    .ToArray();
            }
            // These are the direct parents of every group; a group whose indirect ancestors
            // include another group's direct parent is dropped, so no kept node sits under another
            // kept group.
            var firstParentsHashSet = directGroups
                .Select(nodeg => nodeg.Key.First())
                .ToImmutableHashSet();
            var compatibleNodes = AllNodes
                .Intersect(directGroups
                    .Where(nodeGroup => firstParentsHashSet.Intersect(nodeGroup.Key.Skip(1)).IsEmpty)
                    .SelectMany())
                .ToArray();
            // Nothing is added to the levels when no node survives or the hook refuses them.
            if (compatibleNodes.Length <= 0 || !CanSetParentCursor(parentCursor, compatibleNodes))
                return false;
            // Each kept node is keyed by its nearest ancestor-or-self that is a step node of the
            // parent cursor; a node with none is keyed by null, and ToDictionary throws on a null
            // key.
            var levelCursorNodes = compatibleNodes
                .GroupBy<TContentNode, IContentStepNode>(directChild =>
                    (IContentStepNode)((ContentNode)directChild).N().Y(p => p.Parent.N()).FirstOrDefault(p =>
                        p is IContentStepNode && parentCursorNodesHashSet.Contains(p)))
                .ToDictionary(g => g.Key, g => g.ToArray());
            // Add throws if this parent node set already had a level, but that case returned
            // earlier.
            _levels.Add(parentCursorNodes, levelCursorNodes);
            TrySetParentCursor(parentCursor);
            return true;
        }

        protected virtual void TrySetParentCursor(ISpecializedDataEntity parent) {
        }

        protected virtual bool CanSetParentCursor(ISpecializedDataEntity parent, 
                                                  IEnumerable<TContentNode> newContentNodes) => true;
    }
}
