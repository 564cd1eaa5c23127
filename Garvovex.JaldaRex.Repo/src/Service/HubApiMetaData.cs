/*
 * Models content exchanged with a hub API: HubApiContent carries a report's id, dates, text
 * fields, tags and arrays of metadata and reference entries plus an owner, while HubMetadataKey
 * holds fixed string keys, each prefixed "np-".
 */
using System;

namespace Garvovex.JaldaRex.Repo.Service
{
	public class HubApiContent
	{
		public Guid? Id { get; set; }
		public DateTime? CreatedDate { get; set; }
		public DateTime? ModifiedDate { get; set; }
		public string ModifiedByUserName { get; set; }
		public string Name { get; set; }
		/// <summary>
		/// Type has only a getter returning a constant, so every instance reports the same value
		/// and it cannot be set.
		/// </summary>
		public string Type { get { return "Garvovex report"; } }
		public string Description { get; set; }
		public Uri Uri { get; set; }
		public string SchemaPath { get; set; }
		public string Privileges { get; set; }
		public string[] Tags { get; set; }
		public string[] CustomProperties { get; set; }
		/// <summary>
		/// MetaData, References and Owner are public fields rather than properties, unlike the
		/// members above.
		/// </summary>
		public HubApiMetaData[] MetaData;
		public HubApiReference[] References;
		public HubApiUser Owner;
	}

	public static class HubMetadataKey
	{
		public static string UniqueId = "np-unique-id";
		public static string TaskId = "np-task-id";
		public static string UserId = "np-user-id";
		public static string ReportId = "np-report-id";
		public static string ReportOutputFormat = "np-report-format";
		public static string ReportsToKeep = "np-report-history-max-count";
		public static string DaysToKeep = "np-report-history-max-age";
		public static string NextExpiryTimestamp = "np-purge-next-expiry";
	}
}
