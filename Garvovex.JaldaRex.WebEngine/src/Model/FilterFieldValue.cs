/*
 * One value of a filter field, identified by its own Id.
 */
using System;

namespace Garvovex.JaldaRex.WebEngine.Model
{
	public class FilterFieldValue
	{
		public Guid Id { get; set; }

		public string Value { get; set; }
	}
}
