using Garvovex.Printing.Trees.Template;

namespace Garvovex.Printing.Trees
{
    public partial class TemplateTree
    {
        /// <summary>
        /// The root is kept as given and may be null.
        /// </summary>
        public TemplateTree(TemplateNode root)
        {
            Root = root;
        }

        public TemplateNode Root { get; set; }
    }
}
