/*
 * Wraps a Variable together with a separate Id of its own.
 */
namespace Garvovex.JaldaRex.WebEngine.Model {
	using System;

	public class OrderedVariable {
		public Guid Id { get; set; }
		public Variable Variable { get; set; }
	}
}
