// Stands in for Aspose.Words' document tree base: Node, CompositeNode and the node collections.
// The tree is held in memory; Document.cs loads it from and writes it to WordprocessingML
// (DocumentFormat.OpenXml).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Aspose.Words
{
    public abstract class Node
    {
        internal CompositeNode parent;

        protected Node(DocumentBase doc)
        {
            Document = doc;
        }

        public DocumentBase Document { get; internal set; }

        public CompositeNode ParentNode => parent;

        public Node NextSibling
        {
            get
            {
                if (parent == null) return null;
                int i = parent.children.IndexOf(this);
                return i + 1 < parent.children.Count ? parent.children[i + 1] : null;
            }
        }

        public Node PreviousSibling
        {
            get
            {
                if (parent == null) return null;
                int i = parent.children.IndexOf(this);
                return i > 0 ? parent.children[i - 1] : null;
            }
        }

        public Range Range => new Range(this);

        /// <summary>Removes the node from its parent; a node without a parent stays as it is.</summary>
        public void Remove()
        {
            parent?.RemoveChild(this);
        }

        /// <summary>A copy of the node in the same document, not inserted anywhere; deep copies the children too.</summary>
        public Node Clone(bool isCloneChildren)
        {
            var copy = CloneSelf();
            if (isCloneChildren && this is CompositeNode source)
                foreach (var child in source.children)
                    ((CompositeNode)copy).AppendChild(child.Clone(true));
            return copy;
        }

        internal abstract Node CloneSelf();

        /// <summary>
        /// The text of the node with Word's control characters: a paragraph ends with \r, the last
        /// paragraph of a cell with \a (cell end), the last paragraph of a body with \f (section end);
        /// a row ends with \a as well.
        /// </summary>
        public virtual string GetText() => "";

        /// <summary>The node as plain text (SaveFormat.Text): paragraphs end with a line break, the last one without.</summary>
        public string ToString(SaveFormat saveFormat)
        {
            if (saveFormat != SaveFormat.Text)
                throw new NotSupportedException("Only SaveFormat.Text is supported for a node.");
            var sb = new StringBuilder();
            foreach (var ch in GetText())
            {
                if (ch == '\r' || ch == '\a' || ch == '\f') sb.Append("\r\n");
                else if (ch == '\v') sb.Append("\n");
                else sb.Append(ch);
            }
            return sb.ToString().TrimEnd('\r', '\n');
        }
    }

    public abstract class CompositeNode : Node, IEnumerable
    {
        internal readonly List<Node> children = new List<Node>();

        protected CompositeNode(DocumentBase doc) : base(doc) { }

        public NodeCollection ChildNodes => new NodeCollection(this);

        public Node FirstChild => children.Count > 0 ? children[0] : null;
        public Node LastChild => children.Count > 0 ? children[children.Count - 1] : null;

        public int IndexOf(Node child) => children.IndexOf(child);

        public T AppendChild<T>(T newChild) where T : Node
        {
            Detach(newChild);
            children.Add(newChild);
            Adopt(newChild);
            return newChild;
        }

        public T PrependChild<T>(T newChild) where T : Node
        {
            Detach(newChild);
            children.Insert(0, newChild);
            Adopt(newChild);
            return newChild;
        }

        /// <summary>Inserts after refChild; a null refChild puts the node first.</summary>
        public T InsertAfter<T>(T newChild, Node refChild) where T : Node
        {
            if (refChild == null)
                return PrependChild(newChild);
            if (refChild.parent != this)
                throw new ArgumentException("The reference node is not a child of this node.");
            Detach(newChild);
            children.Insert(children.IndexOf(refChild) + 1, newChild);
            Adopt(newChild);
            return newChild;
        }

        /// <summary>Inserts before refChild; a null refChild appends the node.</summary>
        public T InsertBefore<T>(T newChild, Node refChild) where T : Node
        {
            if (refChild == null)
                return AppendChild(newChild);
            if (refChild.parent != this)
                throw new ArgumentException("The reference node is not a child of this node.");
            Detach(newChild);
            children.Insert(children.IndexOf(refChild), newChild);
            Adopt(newChild);
            return newChild;
        }

        public Node RemoveChild(Node oldChild)
        {
            if (oldChild.parent != this)
                throw new ArgumentException("The node is not a child of this node.");
            children.Remove(oldChild);
            oldChild.parent = null;
            return oldChild;
        }

        public void RemoveAllChildren()
        {
            foreach (var c in children) c.parent = null;
            children.Clear();
        }

        private void Detach(Node n)
        {
            if (n == this) throw new ArgumentException("A node cannot be its own child.");
            n.parent?.RemoveChild(n);
        }

        private void Adopt(Node n)
        {
            n.parent = this;
            if (n.Document != Document && Document != null)
                SetDocument(n, Document);
        }

        private static void SetDocument(Node n, DocumentBase doc)
        {
            n.Document = doc;
            if (n is CompositeNode c)
                foreach (var child in c.children) SetDocument(child, doc);
        }

        internal IEnumerable<Node> Descendants()
        {
            foreach (var c in children)
            {
                yield return c;
                if (c is CompositeNode cc)
                    foreach (var d in cc.Descendants()) yield return d;
            }
        }

        public override string GetText() => string.Concat(children.Select(c => c.GetText()));

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    /// <summary>A live view of a node's children.</summary>
    public class NodeCollection : IEnumerable<Node>
    {
        private readonly CompositeNode owner;
        internal NodeCollection(CompositeNode owner) { this.owner = owner; }
        public int Count => owner.children.Count;
        public Node this[int index] => owner.children[index];
        public IEnumerator<Node> GetEnumerator() => owner.children.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A live view of the children of one kind.</summary>
    public class TypedNodeCollection<T> : IEnumerable<T> where T : Node
    {
        private readonly CompositeNode owner;
        internal TypedNodeCollection(CompositeNode owner) { this.owner = owner; }
        private List<T> Items => owner.children.OfType<T>().ToList();
        public int Count => Items.Count;
        public T this[int index] => index >= 0 && index < Count ? Items[index] : null;
        public T Add(T node) => owner.AppendChild(node);
        public IEnumerator<T> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ParagraphCollection : TypedNodeCollection<Paragraph> { internal ParagraphCollection(CompositeNode o) : base(o) { } }
    public class RunCollection : TypedNodeCollection<Run> { internal RunCollection(CompositeNode o) : base(o) { } }
}
