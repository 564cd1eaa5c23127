using Garvovex.Printing.Filters;

namespace Garvovex.Printing.Trees.Template
{
    public abstract partial class TemplateNode
    {
        /// <summary>
        /// The filters applied to this node's content, resolved from NodeFilterIds.
        /// </summary>
        public FilterSequence NodeFilter { get; set; }
    }
}
