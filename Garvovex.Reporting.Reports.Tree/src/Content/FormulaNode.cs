/*
 * Holds the result of a formula template node in content: the computed Value as an untyped object
 * and a separate DisplayValue string, both set from outside.
 */
using Newtonsoft.Json;

namespace Garvovex.Reporting.Reports.Tree.Content {
	public class FormulaNode : ContentLeafNode<Template.FormulaNode> {
		private object _value;
		private string _displayValue;
		public FormulaNode(Template.FormulaNode templateFormulaNode) : base(templateFormulaNode) { }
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
