using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Garvovex.Printing.Trees
{
    /// <summary>
    /// Node of a tree whose nodes are all TN. AddChild moves a node from its old parent to this one
    /// and sets its Parent; Parent is not serialized and is set again when a tree is read back.
    /// </summary>
    public abstract partial class TreeNode<TN> where TN : TreeNode<TN>
    {
        private readonly List<TN> _children = new List<TN>();
        private TN _parent;

        protected TreeNode(IEnumerable<TN> children)
        {
            if (children == null) return;
            foreach (var child in children)
                if (child != null) AddChild(child);
        }

        [JsonIgnore]
        public virtual TN Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        public IList<TN> Children
        {
            get { return _children; }
        }

        [JsonIgnore]
        public virtual bool HasChildren
        {
            get { return _children.Count > 0; }
        }

        public virtual TN AddChild(TN child)
        {
            if (child == null) throw new ArgumentNullException(nameof(child));
            if (ReferenceEquals(child, this)) throw new InvalidOperationException("A node cannot be its own child");

            var oldParent = child.Parent;
            if (oldParent != null && !ReferenceEquals(oldParent, this))
                oldParent._children.Remove(child);

            if (!_children.Contains(child))
                _children.Add(child);
            child.Parent = (TN)this;
            return child;
        }

        public virtual bool RemoveChild(TN child)
        {
            if (child == null) throw new ArgumentNullException(nameof(child));
            if (!_children.Remove(child)) return false;
            if (ReferenceEquals(child.Parent, this)) child.Parent = null;
            return true;
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            foreach (var child in _children)
                if (!ReferenceEquals(child.Parent, this))
                    child.Parent = (TN)this;
        }
    }
}
