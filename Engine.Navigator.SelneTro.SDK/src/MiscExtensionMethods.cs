/*
 * String helpers for SelneTro connection strings and column identifiers. The Identity is split at
 * its first backslash into a directory and a user id. The host and path prefix are taken from
 * ProxyUrl. Backslash-separated column ids are read by position and converted to field or
 * dimension ids, with measure ids mapping to null.
 */
using Garvovex.Engine;
using Garvovex.JaldaRex.Common.Utils;
using SelneTro.Client;
using System;
using System.Linq;


namespace Engine.Navigator.SelneTro.SDK
{
	public static class MiscExtensionMethods
	{
		public static string UserId(this SelneTroConnectionString connectionString)
		{
			return connectionString.Identity.Substring(connectionString.Identity.IndexOf(@"\", StringComparison.Ordinal) + 1);
		}

		public static string UserDirectory(this SelneTroConnectionString connectionString)
		{
			return connectionString.Identity.Substring(0, connectionString.Identity.IndexOf(@"\", StringComparison.Ordinal));
		}

		// Extension methods on ConnectionString

		// Extracts a host from ProxyUR
		// example ProxyURl = https://myserver.mydomain.com/prefix
		// the function returns myserver.mydomain.com
		public static string ProxyHost(this SelneTroConnectionString connectionString)
		{
			return connectionString.ProxyUrl.Host;
		}

		// Extracts a prefix from ProxyUR
		// example ProxyURl = https://myserver.mydomain.com/prefix
		// the function returns /prefix
		public static string ProxyPrefix(this SelneTroConnectionString connectionString)
		{
			// The leading slash is dropped by Substring(1), so the path "/prefix/" first becomes
			// "prefix/" and then "prefix"; a root path gives "".
			var prefix = connectionString.ProxyUrl.AbsolutePath == @"/" ? "" : connectionString.ProxyUrl.AbsolutePath.Substring(1);

			// remove final "/", otherwise the API URL becomes https://server.domain.com//qrs/...
			if (prefix.EndsWith(@"/"))
				prefix = prefix.Substring(0, prefix.Length - 1);

			return prefix;
		}

		public static string RemovePrefix(this string st, string prefix)
		{
			// Only a leading match is removed; otherwise the input comes back unchanged.
			if (st.StartsWith(prefix))
				return st.Substring(prefix.Length);
			else
				return st;
		}

		public static string ExtractObjectID(this string st)
		{
			// Segments are taken by position: "a\b\c\d" gives "b" here, "c" as the column type and
			// "d" as the column id. Fewer segments throw IndexOutOfRangeException.
			return st.Split('\\')[1];
		}

		public static string ExtractColumnType(this string st)
		{
			return st.Split('\\')[2];
		}

		public static string ExtractColumnID(this string st)
		{
			return st.Split('\\')[3];
		}


		// Convert the expert's column if provided by MasterItemID to FieldID (needed to build source expressions)
		public static string ConvertMasterItemIDToFieldID(this string st, IApp app)
		{
			// The order of the checks decides the result for ids matching several chunks: a
			// dimension master item wins over a field, and either wins over a measure. An id
			// matching none is returned unchanged.
			if (st.Contains(Constants.DimensionMasterItemChunk))
			{
				var masterDimensionID = st.Substring(st.LastIndexOf(@"\", StringComparison.Ordinal) + 1);
				var dim = app.GetDimension(masterDimensionID);
				// Only single-field dimensions are accepted. A dimension with no field defs passes
				// this check, but then First() throws InvalidOperationException.
				if (dim.Properties.Dim.FieldDefs.Count() > 1)
					throw new Exception($"ERROR : Unsupported feature : the Dimension Master Item {st} contains more than 1 field.");

				var cubeFieldName = dim.Properties.Dim.FieldDefs.First();
				// A field def starting with "=" is rejected as a calculated dimension.
				if (cubeFieldName.StartsWith("="))
					throw new Exception($"ERROR : Unsupported feature : the Dimension Master Item {st} contains a calculated dimension.");

				return Constants.FieldIdPrefix + cubeFieldName;
			}

			if (st.Contains(Constants.FieldChunk))
			{
				var cubeFieldName = st.Substring(st.LastIndexOf(@"\", StringComparison.Ordinal) + 1);
				return Constants.FieldIdPrefix + cubeFieldName;
			}

			if (st.Contains(Constants.MeasureMasterItemChunk) || st.Contains(Constants.MeasureChunk))
			{
				return null;
			}
			return st;
		}

		// Convert the expert's column ID provided by MasterItemID or FieldID to DimensionID
		public static string ColumnIDToDimensionID(this string columnId)
		{
			// For dimension master items and fields the last backslash segment is returned;
			// measures give null, and anything else is returned unchanged.
			if (columnId.Contains(Constants.DimensionMasterItemChunk) || columnId.Contains(Constants.FieldChunk))
			{
				return columnId.Substring(columnId.LastIndexOf(@"\", StringComparison.Ordinal) + 1);
			}

			if (columnId.Contains(Constants.MeasureMasterItemChunk) || columnId.Contains(Constants.MeasureChunk))
				return null;
			else
				return columnId;
		}
	}
}
