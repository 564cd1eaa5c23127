using Newtonsoft.Json;
using Garvovex.Printing.Trees.Content;

namespace Garvovex.Reporting.Reports.Tree.Content
{
    /// <summary>
    /// Content node of cell engine objects
    /// </summary>
    public class CellNode : ContentObjectLeafNode<Template.CellNode>
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="cellTemplateNode">Node structure template</param>
        public CellNode(Template.CellNode cellTemplateNode) : base(cellTemplateNode) { }

        /// <summary>
        /// Raw data in given format.
        /// </summary>
        public byte[] RawBytes { get; set; }
    }
}
