/*
 * Content leaf for a title template node, storing its untyped Value and a DisplayValue string;
 * nothing here derives one from the other.
 */
using Newtonsoft.Json;

namespace Garvovex.Reporting.Reports.Tree.Content {
	public class TitleNode : ContentObjectLeafNode<Template.TitleNode> {
		private object _value;
		private string _displayValue;
		public TitleNode(Template.TitleNode titleTemplateNode) : base(titleTemplateNode) { }
		public object Value {
			get => _value;
			set => _value = value;
		}
		public string DisplayValue {
			get => _displayValue;
			set => _displayValue = value;
		}
	}
}
