using System;
using System.Collections.Generic;

namespace Garvovex.Printing.Trees.Template
{
    /// <summary>
    /// Node of a template tree. NodeFilterIds names the filters that apply to the node's content.
    /// </summary>
    public abstract partial class TemplateNode : TreeNode<TemplateNode>
    {
        protected TemplateNode(IEnumerable<TemplateNode> children)
            : base(children)
        {
        }

        public virtual IList<Guid> NodeFilterIds
        {
            get { return new List<Guid>(); }
        }
    }
}
