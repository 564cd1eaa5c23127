/*
 * Holds the members shared by filter field view models, including the owning FilterId, the list of
 * values and an OverrideValues flag.
 */
using System;
using System.Collections.Generic;

namespace Garvovex.JaldaRex.WebEngine.Model
{
	public class BaseFilterField
	{
		public Guid Id { get; set; }

		public string Name { get; set; }		

		public string Description { get; set; }

		public string QvId { get; set; }

		public Guid FilterId { get; set; }

		public bool OverrideValues { get; set; }

		public IList<FilterFieldValue> Values { get; set; }
	}
}
