/*
 * Looks up a connection string by id in the transformation configuration, returning null when the
 * configuration, its map or the id is missing.
 */
namespace Garvovex.Reporting.Reports.Tree {
	using System;
	using Printing.Trees;
	internal static class TcTransformationConfigHelper {
		public static string GetConnectionString(this TcTransformationConfig @this, Guid guid) {
			if (@this == null || @this.ConnectionStrings == null) {
				return null;
			}
			return @this.ConnectionStrings.TryGetValue(guid, out var connectionString) ? connectionString : null;
		}
	}
}
