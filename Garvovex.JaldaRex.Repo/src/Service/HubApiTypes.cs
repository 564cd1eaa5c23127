using System;

namespace Garvovex.JaldaRex.Repo.Service
{
	/// <summary>
	/// One metadata entry of a shared content item on the hub.
	/// </summary>
	public class HubApiMetaData
	{
		public string Key { get; set; }
		public string Value { get; set; }
	}

	/// <summary>
	/// One file stored against a shared content item on the hub.
	/// </summary>
	public class HubApiReference
	{
		public string DataLocation { get; set; }
		public string ExternalPath { get; set; }
	}

	public class HubApiUser
	{
		public Guid? Id { get; set; }
	}
}
