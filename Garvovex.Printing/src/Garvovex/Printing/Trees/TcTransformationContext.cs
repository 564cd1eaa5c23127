using Garvovex.Printing.Trees.Content;

namespace Garvovex.Printing.Trees
{
    /// <summary>
    /// Where a template node is being turned into content: the configuration and the content node
    /// its content will hang under.
    /// </summary>
    public partial class TcTransformationContext
    {
        public TcTransformationContext(TcTransformationConfig configuration, ContentNode parentContentNode)
        {
            Configuration = configuration;
            ParentContentNode = parentContentNode;
        }

        public TcTransformationConfig Configuration { get; }

        public ContentNode ParentContentNode { get; }
    }
}
