using Newtonsoft.Json;
using Garvovex.Printing.Trees.Content;
using Garvovex.Reporting.Engine.Messages;
using Template = Garvovex.Reporting.Reports.Tree.Template;

namespace Garvovex.Reporting.Reports.Tree.Content
{
    /// <summary>
    /// Content node of a grid column
    /// </summary>
    public class ColumnNode : ContentObjectLeafNode<Template.ColumnNode>
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="templateColumnNode">Node structure template</param>
        public ColumnNode(Template.ColumnNode templateColumnNode) : base(templateColumnNode) { }

        /// <summary>
        /// Raw bytes
        /// </summary>
        public byte[] RawBytes { get; set; }

        /// <summary>
        /// Data type of bytes column uses
        /// </summary>
        public ColumnType DataType { get; set; }
    }
}
