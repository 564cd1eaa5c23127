/*
 * Filter models at three levels of detail. BaseFilter holds identity and status. BareFilter adds
 * deletion, the app, timestamps and fields. BareImportFilter keeps only Id and Name.
 */
namespace Garvovex.JaldaRex.WebEngine.Model
{
	using System;
	using System.Collections.Generic;
	using NodaTime;

	public class BaseFilter
    {
		public Guid Id { get; set; }
		public int Version { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public bool Enabled { get; set; }
	}

	public class BareFilter : BaseFilter
	{
		public bool Deleted { get; set; }
		public AppWithConnections App { get; set; }
		/// <summary>
		/// The setter is protected internal, so only this assembly or subclasses can change
		/// Created.
		/// </summary>
		public LocalDateTime Created { get; protected internal set; }
		public LocalDateTime LastUpdate { get; set; }
		/// <summary>
		/// It starts as an empty list rather than null.
		/// </summary>
		public IList<FilterField> Fields { get; set; } = new List<FilterField>();
	}

	public class BareImportFilter
	{
		public Guid Id { get; set; }
		public string Name { get; set; }
	}
}
