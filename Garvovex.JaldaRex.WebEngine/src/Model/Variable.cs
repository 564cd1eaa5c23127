/*
 * A variable model whose Map property derives a mapping key from VariableType and related fields.
 */
namespace Garvovex.JaldaRex.WebEngine.Model {
	using System;

	public class Variable
	{
		public Guid Id { get; set; }
		public string Name { get; set; }
		public bool IsSystem { get; set; }
		public string VariableType { get; set; }
		public string Value { get; set; }
		public string EntityName { get; set; }
		public string PropertyName { get; set; }
		public string Format { get; set; }
		public string AsPath { get; set; }
		public bool DeletedFromDocument { get; set; }
		public Guid? DataConnectionId { get; set; }
		
		public string Map
		{
			get
			{
				// A null type and any type not listed below both yield this empty result.
				var mapping = "";
				if (VariableType == null)
				{
					return mapping;
				}

				// Matching ignores case, but the ixrora, field, date and time cases return
				// VariableType as written, so "Date" stays "Date".
				switch (VariableType.ToLowerInvariant())
				{
					case "jaldarex":
						// For example, EntityName "Order" and PropertyName "Id" give "OrderId",
						// and a null part adds nothing.
						mapping = EntityName + PropertyName;
						break;
					case "ixrora":
					case "field":
					case "date":
					case "time":
						mapping = VariableType;
						break;
					case "string":
						// Only a system variable named exactly "Separator" (case-sensitive) maps
						// to "separator".
						mapping = (Name == "Separator" && IsSystem) ? "separator" : "string";
						break;
				}

				return mapping;
			}
		}
	}
}
