/*
 * Content leaf for a single-value template node. It keeps the value as an untyped object next to
 * its DisplayValue string, and both are plain settable properties.
 */
using Newtonsoft.Json;

namespace Garvovex.Reporting.Reports.Tree.Content {
	public class SingleValueNode : ContentObjectLeafNode<Template.SingleValueNode> {
		private object _value;
		private string _displayValue;
		public SingleValueNode(Template.SingleValueNode singleValueTemplateNode) : base(singleValueTemplateNode) { }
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
