/*
 * Holds an Id and an ordered list of OrderedVariable entries.
 */
namespace Garvovex.JaldaRex.WebEngine.Model
{
	using System;
	using System.Collections.Generic;

	public class VariableSequence
	{
		public Guid Id { get; set; }
		public IList<OrderedVariable> Variables;
	}
}
