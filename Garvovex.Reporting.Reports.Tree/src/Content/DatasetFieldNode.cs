/*
 * Leaf content node that holds one dataset field value for a template field node, together with
 * its display text.
 */
using Newtonsoft.Json;
using Garvovex.Printing.Trees.Content;

namespace Garvovex.Reporting.Reports.Tree.Content
{
    public class DatasetFieldNode : ContentObjectLeafNode<Template.DatasetFieldNode>
    {
        public DatasetFieldNode(Template.DatasetFieldNode templateDatasetFieldNode) : base(templateDatasetFieldNode) { }
        public object Value { get; set; }
        public string DisplayValue { get; set; }
    }
}
