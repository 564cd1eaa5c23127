/*
 * App models: BareApp holds identity, version, name, status flags and project path, and App adds
 * an SMTP configuration id.
 */
namespace Garvovex.JaldaRex.WebEngine.Model 
{
	using System;

	public class BareApp
	{
		public Guid Id { get; set; }
		public int Version { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public bool Enabled { get; set; }
		public bool Deleted { get; set; }
		public string NpProjectPath { get; set; }
	}

	public class App : BareApp
	{
		public Guid SmtpConfigurationId { get; set; }
	}
}
