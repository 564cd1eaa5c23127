/*
 * Holds the root content node of a content tree; the root can be set again later.
 */
using Garvovex.Printing.Trees.Content;

namespace Garvovex.Printing.Trees
{
    public partial class ContentTree
    {
        public ContentTree(ContentNode root)
        {
            Root = root;
        }

        public ContentNode Root { get; set; }
    }
}
